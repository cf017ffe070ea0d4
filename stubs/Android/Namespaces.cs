// Plain stand-in of the Android platform for running the app here: namespaces (and the types
// named in `using static`) that the app imports without using anything else from them.
namespace Android.Locations { public class Placeholder { } }
namespace Android.Runtime { public static class ResourceIdManager { public static void UpdateIdValues() { } } }
namespace Android.App { public class Notification { } }
namespace Android.App.Job { public class Placeholder { } }
namespace Android.Print { public class PrintAttributes { } }
namespace Android.Animation { public class Placeholder { } }
namespace Android.Preferences { public class Placeholder { } }
namespace AndroidX.ViewPager2.Widget { public class Placeholder { } }
