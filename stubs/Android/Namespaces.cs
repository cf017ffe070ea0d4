// Stand-in for the Android platform: namespaces that the app imports. Their types grow as the
// app's screens need them.
namespace Android.Content { public class Context { } }
namespace Android.Locations { public class Placeholder { } }
namespace Android.OS { public class Bundle { } }
namespace Android.Runtime { public static class ResourceIdManager { public static void UpdateIdValues() { } } }
namespace AndroidX.SwipeRefreshLayout.Widget { public class Placeholder { } }
namespace Java.Lang { public class Placeholder { } }
namespace Java.Util { public class Placeholder { } }
namespace Android.App { public class Notification { } }
namespace Android.Print { public class PrintAttributes { } }
namespace AndroidX.ViewPager2.Adapter { public class Placeholder { } }
namespace AndroidX.ViewPager2.Widget { public class Placeholder { } }
