using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using FalconUI.Utils;

namespace Garsania.Utils
{
    /// <summary>
    /// Sets up NLog (debug.log and error.log in the Personal folder) and reports errors: each one
    /// is logged and sent to analytics as an error report.
    /// </summary>
    public static class Logging
    {
        public static void Init()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, new FileTarget("debug") { FileName = Path.Combine(documentsPath, "debug.log") });
            config.AddRule(LogLevel.Error, LogLevel.Fatal, new FileTarget("error") { FileName = Path.Combine(documentsPath, "error.log") });
            LogManager.Configuration = config;
        }

        public static void ReportError(this Logger log, string message, Dictionary<string, string> properties = null)
        {
            log.Error(Describe(message, properties));
            Analytics.LogErrorReport(new Exception(message));
        }

        public static void ReportError(Logger log, Exception exception, string message, Dictionary<string, string> properties = null)
        {
            log.Error(exception, Describe(message, properties));
            Analytics.LogErrorReport(exception);
        }

        static string Describe(string message, Dictionary<string, string> properties)
        {
            // Properties are appended as "key=value" pairs, e.g. "Unable to attach (created=True)".
            return properties == null ? message : $"{message} ({string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))})";
        }
    }
}
