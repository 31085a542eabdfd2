/*
 * Analytics sink for screen changes, user properties, and named events that carry no parameter,
 * one string or integer parameter, or string and integer dictionaries.
 */
using System.Collections.Generic;

namespace Garsania.UI.Platform.Firebase
{
    public interface IAnalytics
    {
        void ScreenChange(string screenName);

        void StoreProperty(string userProperty, string val);

        void LogEvent(string eventName);

        void LogEvent(string eventName, string key, string val);

        void LogEvent(string eventName, string key, int val);

        void LogEvent(string eventName, Dictionary<string, string> stringParams, Dictionary<string, int> intParams);
    }
}
