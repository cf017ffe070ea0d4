/*
 * Collects small Android helpers used across the app together with a thin wrapper over Firebase
 * Analytics. The view helpers walk the parent chain, toggle visibility, or choose an
 * API-level-specific call for HTML text and version codes. AppAnalytics keeps one static
 * FirebaseAnalytics client set by Init, and every wrapper returned by Instance shares it. Init
 * must therefore run before events, user ids or properties are sent; until then each of those
 * calls only prints a warning.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Google.Android.Material.TextField;
using Garrino.Mobile;
using Console = System.Console;
using Object = Java.Lang.Object;

namespace Garrino.Mobile.Droid
{
    public static class Extensions
    {
        public static Color GetColorFromAttribute(this Context value, int attribute)
        {
            // Resolves the attribute against the context's theme through a one-entry styled array
            // and reads the color at index 0; the second GetColor argument is what comes back when
            // that entry holds no color.
            TypedArray typedArray = value.ObtainStyledAttributes(new int[] { attribute });
            return typedArray.GetColor(0, attribute);
        }
        
        /// <summary>
        /// Provides the package's full version comprised by the version name, code and SHA
        /// </summary>
        /// <returns>The package full version.</returns>
        /// <param name="self">Self.</param>
        public static string GetFullVersion(this Android.Content.PM.PackageInfo self)
        {
            string sha = string.Empty;

            // Before Android P the int VersionCode is read, from P on the long code; e.g. name 2.1
            // with code 40 produces a string starting v2.1 (40).
            var code = Build.VERSION.SdkInt < BuildVersionCodes.P ? self.VersionCode : self.LongVersionCode;

            return $"v{self.VersionName} ({code}) {sha}";
        }

        // SetHtmlText adds compatible setter of this text's formatted content.
        public static void SetHtmlText(this TextView self, string htmlText)
        {
            // Null or empty input clears the text instead of being parsed.
            if (string.IsNullOrEmpty(htmlText)){
                self.Text = string.Empty;
                return;
            }
            
            // EXAMPLE: self.SetHtmlText("<p>First paragraph.</p><p>Second paragraph.</p>");
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                // Before Android N only the one-argument FromHtml exists; from N the legacy mode
                // flag keeps the same parsing behavior.
                self.TextFormatted = Html.FromHtml(htmlText);
            }
            else
            {
                self.TextFormatted = Html.FromHtml(htmlText, FromHtmlOptions.ModeLegacy);
            }
        }

        public static int GetAdapterPositionInRecyclerView(this View value, RecyclerView recyclerView)
        {
            // Climbs to the ancestor that is a direct child of a RecyclerView, then asks
            // recyclerView for that child's adapter position; returns -1 when no RecyclerView lies
            // above the view.
            var itemInView = value;
            while (itemInView != null && !(itemInView.Parent is RecyclerView))
                itemInView = itemInView.Parent as View;

            if (itemInView == null) return -1;

            return recyclerView.GetChildAdapterPosition(itemInView);
        }

        public static T GetAncester<T>(this View value) where T : View
        {
            // Starts at the parent, so the view itself never matches, and returns the nearest
            // ancestor of type T or null; callers that set Error on the result directly need a
            // TextInputLayout above the field.
            var parent = value.Parent;
            while (parent != null && !(parent is T))
                parent = parent.Parent;
            return parent as T;
        }

        public static void SetGone(this View value, bool isGone)
        {
            // Gone also frees the view's layout space, unlike SetInvisible, which keeps the space
            // reserved.
            value.Visibility = isGone ? ViewStates.Gone : ViewStates.Visible;
        }

        public static void SetInvisible(this View value, bool isInvisible)
        {
            value.Visibility = isInvisible ? ViewStates.Invisible : ViewStates.Visible;
        }

        public static string Decode(string utf8String)
        {
            // Treats each char as one byte and decodes those bytes as UTF-8, turning UTF-8 text
            // that was read as single-byte characters back into real characters; e.g. chars U+00C3
            // U+00A9 become bytes C3 A9 and decode to é. A char above 0xFF loses its high byte in
            // the cast, and null input throws on Length, which the catch turns into returning the
            // input unchanged.
            try
            {
                byte[] bytes = new byte[utf8String.Length];
                for (int i = 0; i < utf8String.Length; i++)
                {
                    bytes[i] = (byte)utf8String[i];
                }
                return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                return utf8String;
            }
        }
    }

    public class AppAnalytics
    {
        /// <summary>
        /// Static, so every AppAnalytics object, including each new one from Instance, sees the
        /// client set by Init.
        /// </summary>
        static FirebaseAnalytics analytics;

        public static AppAnalytics Instance
        {
            get
            {
                // Each access builds a new wrapper; the only shared state is the static client.
                return new AppAnalytics();
            }
        }
        public void Init(Context context)
        {
            Console.WriteLine("==FIREBASE NAME: {0}", Firebase.FirebaseApp.Instance.Name);
            analytics = FirebaseAnalytics.GetInstance(context);
        }

        public void LogEvent(string name, Dictionary<object, object> @params)
        {
            if (analytics == null)
            {
                Console.WriteLine("[AppAnalytics] WARNING: AppAnalytics has not been initialized. Use AppAnalytics.Init(Context) to fix this problem.");
                return;
            }

            Console.WriteLine("[AppAnalytics] Sending {0} event", name);
            var bundle = new Bundle();
            // A null params dictionary yields an empty bundle; keys and values are sent as their
            // ToString text.
            foreach(var key in @params?.Keys ?? new Dictionary<object, object>().Keys)
            {
                bundle.PutString(key.ToString(), @params[key].ToString());
                Console.WriteLine("[AppAnalytics] {0}: {1}", key.ToString(), @params[key].ToString());
            }

            analytics.LogEvent(name, bundle);
        }

        public void SetUserId(string id)
        {
            if (analytics == null)
            {
                Console.WriteLine("[AppAnalytics] WARNING: AppAnalytics has not been initialized. Use AppAnalytics.Init(Context) to fix this problem.");
                return;
            }

            Console.WriteLine("[AppAnalytics] Sending user identifier {0}", id);
            analytics.SetUserId(id);
            // The same id is also attached to Crashlytics crash reports.
            FirebaseCrashlytics.Instance.SetUserId(id);
        }

        public void SetUserProperty(string name, string value)
        {
            if (analytics == null)
            {
                Console.WriteLine("[AppAnalytics] WARNING: AppAnalytics has not been initialized. Use AppAnalytics.Init(Context) to fix this problem.");
                return;
            }

            Console.WriteLine("[AppAnalytics] Sending user property {0} as {1}", name, value);
            // A null value is sent as an empty string.
            analytics.SetUserProperty(name, value ?? string.Empty);
        }

        /// <summary>
        /// Derives from the Firebase constant classes so the app's own event and parameter names
        /// are reached through the same type as the built-in ones.
        /// </summary>
        public class Event : FirebaseAnalytics.Event
        {
            public const string ButtonPressed = "button_pressed";
            public const string ReturnPressed = "return_pressed";
        }

        public class Param : FirebaseAnalytics.Param
        {
            public const string Sender = "sender";
        }
    }
}
