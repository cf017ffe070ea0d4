using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Firebase messaging service of the app; gives the device's push token to sign-in, sign-up
    /// and account deletion.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AppFirebaseMessagingService : FirebaseMessagingService
    {
        public static string GetToken(Context context)
        {
            return FirebaseMessaging.Instance.GetToken().Result;
        }
    }
}
