/*
 * Converts the Output and auto-update settings between three forms: the enum, the string stored in
 * settings and the text shown in the UI. Reading either string form back is lenient, and anything
 * unrecognised becomes PlainText.
 */
using Garsania.Services;

namespace FalconUI.Utils {
    public static class SettingsUtils {
        const string SET_PLAINTEXT = "PlainText";
        const string SET_CSV = "CSV";
        const string DISP_PLAINTEXT = "Plain Text";
        const string DISP_CSV = "CSV";
        const string DISP_WifiOnly = "Wi-Fi Only";
        const string DISP_Always = "Always";
        
        /// <summary>
        /// An Output value other than PlainText and CSV maps to an empty string, both here and in
        /// GetOutputSettingsValue.
        /// </summary>
        public static string GetOutputDisplayString(this Settings.Output output) {
            switch (output) {
                case Settings.Output.PlainText:
                    return DISP_PLAINTEXT;
                case Settings.Output.CSV:
                    return DISP_CSV;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Matches the exact, case-sensitive display text; null or unknown text yields PlainText. A
        /// round trip from GetOutputDisplayString returns the original value for both known
        /// outputs.
        /// </summary>
        public static Settings.Output GetOutputFromDisplayString(string outputDisplay) {
            switch (outputDisplay) {
                case DISP_PLAINTEXT:
                    return Settings.Output.PlainText;
                case DISP_CSV:
                    return Settings.Output.CSV;
                default:
                    return Settings.Output.PlainText;
            }
        }

        public static string GetOutputSettingsValue(this Settings.Output output) {
            switch (output) {
                case Settings.Output.PlainText:
                    return SET_PLAINTEXT;
                case Settings.Output.CSV:
                    return SET_CSV;
                default:
                    return string.Empty;
            }
        }
        public static Settings.Output GetOutputFromSetting(string outputSetting) {
            switch (outputSetting) {
                case SET_PLAINTEXT:
                    return Settings.Output.PlainText;
                case SET_CSV:
                    return Settings.Output.CSV;
                default:
                    return Settings.Output.PlainText;
            }
        }

        /// <summary>
        /// Only Always has its own text; WifiOnly and any other value show as Wi-Fi Only.
        /// </summary>
        public static string GetAutoUpdateDisplayString(Settings.AutoUpdatePreferenceOptions preference) {
            switch(preference) {
                case Settings.AutoUpdatePreferenceOptions.Always:
                    return DISP_Always;
                case Settings.AutoUpdatePreferenceOptions.WifiOnly:
                default:
                    return DISP_WifiOnly;
            }
        }
    }
}
