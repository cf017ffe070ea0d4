// Namespaces that files import without using anything from them.
namespace Garrino.Utils { }
namespace Garrino.Mobile.Activities { }
namespace Garrino.Mobile.Services { }
