/*
 * Forwards app analytics events and user properties to Firebase Analytics through one static
 * instance that every Analytics object shares. Init must run with an activity before the
 * dependency service constructs this class, because the constructor throws while that instance is
 * unset. Each LogEvent overload packs its parameters into a new Bundle and logs it. ScreenChange
 * reuses the string overload with the platform's screen-view event and parameter names.
 */
using Firebase.Analytics;
using Android.OS;
using System;
using Garsania.UI.Platform.Firebase;
using System.Collections.Generic;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.Analytics))]
namespace Garsania.Android.Platform
{
    public class Analytics : IAnalytics
    {
        static FirebaseAnalytics firebaseAnalytics;
        static Activity mainActivity;

        public Analytics()
        {
            // Fails fast when Init has not run, so later calls never reach a null instance.
            if(firebaseAnalytics == null)
            {
                throw new ArgumentNullException("firebaseAnalytics", "Firebase was never initialized with Analytics.Init()!");
            }
        }

        public static void Init(Activity activity)
        {
            mainActivity = activity;
            firebaseAnalytics = FirebaseAnalytics.GetInstance(activity);
        }

        public void LogEvent(string eventName)
        {
            Bundle eventBundle = new Bundle();
            firebaseAnalytics.LogEvent(eventName, eventBundle);
        }

        public void LogEvent(string eventName, string key, string val)
        {
            Bundle eventBundle = new Bundle();
            eventBundle.PutString(key, val);
            firebaseAnalytics.LogEvent(eventName, eventBundle);
        }

        public void LogEvent(string eventName, string key, int val)
        {
            Bundle eventBundle = new Bundle();
            eventBundle.PutInt(key, val);
            firebaseAnalytics.LogEvent(eventName, eventBundle);
        }

        /// <summary>
        /// String parameters go in first and integer ones second, so a key present in both
        /// dictionaries ends up with its integer value; a null dictionary throws when enumerated.
        /// </summary>
        public void LogEvent(string eventName, Dictionary<string, string> stringParams, Dictionary<string, int> intParams)
        {
            Bundle eventBundle = new Bundle();
            foreach(KeyValuePair<string, string> param in stringParams)
            {
                eventBundle.PutString(param.Key, param.Value);
            }
            foreach (KeyValuePair<string, int> param in intParams)
            {
                eventBundle.PutInt(param.Key, param.Value);
            }
            firebaseAnalytics.LogEvent(eventName, eventBundle);
        }

        public void ScreenChange(string screenName)
        {
            LogEvent(FirebaseAnalytics.Event.ScreenView, FirebaseAnalytics.Param.ScreenName, screenName);
        }

        public void StoreProperty(string userProperty, string val)
        {
            firebaseAnalytics.SetUserProperty(userProperty, val);
        }
    }
}
