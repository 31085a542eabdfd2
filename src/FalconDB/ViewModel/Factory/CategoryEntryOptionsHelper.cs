/*
 * Saves and restores each category's default variant, condition and language as a compact settings
 * string, falling back to catalogue defaults. GetSettingsString writes one
 * "category,variant,condition,language" group per entry, joined by semicolons.
 * LoadFromSettingsString parses that string back and adds default entries for categories it lacks.
 * If parsing fails or any saved id is no longer known, it returns the whole default list instead.
 * Defaults are read from CategoryUI, ConditionUI and LanguageUI, so those must be loaded first.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using NLog;
using Garsania.Utils;

namespace FalconDB.ViewModel.Factory
{
    public static class CategoryEntryOptionsHelper
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Example: two entries give "1,2,3,4;2,5,6,7"; an empty list gives an empty string.
        /// </summary>
        public static string GetSettingsString(IList<CategoryEntryOptions> listEntryOptions)
        {
            List<string> settings = new List<string>();
            foreach (CategoryEntryOptions option in listEntryOptions)
            {
                settings.Add(string.Format("{0},{1},{2},{3}",
                    option.CategoryId,
                    option.DefaultVariantId,
                    option.DefaultConditionId,
                    option.DefaultLanguageId));
            }

            return string.Join(";", settings);
        }

        public static IList<CategoryEntryOptions> LoadFromSettingsString(string settingsString)
        {
            bool useDefault = false;

            // Built before parsing so the defaults can both fill gaps and serve as the fallback.
            // This call runs outside the try, so an exception thrown here reaches the caller.
            IList<CategoryEntryOptions> defaultSettings = LoadFromDefault();

            List<CategoryEntryOptions> setting = new List<CategoryEntryOptions>();

            try
            {
                if (!string.IsNullOrEmpty(settingsString))
                {
                    foreach (string s in settingsString.Split(';'))
                    {
                        // A group with fewer than four fields or a non-numeric field throws, and
                        // the catch below then discards the whole string. Extra fields are
                        // ignored, and duplicate category ids are kept as separate entries.
                        string[] split = s.Split(',');
                        CategoryEntryOptions e = new CategoryEntryOptions
                        {
                            CategoryId = int.Parse(split[0]),
                            DefaultVariantId = int.Parse(split[1]),
                            DefaultConditionId = int.Parse(split[2]),
                            DefaultLanguageId = int.Parse(split[3])
                        };
                        setting.Add(e);
                    }
                }

                // somehow, defaults were missed
                foreach(var entry in defaultSettings)
                {
                    // Adds a default only for categories absent from the string, so a string that
                    // lacks a loaded category still yields an entry for it.
                    if (setting.FirstOrDefault(e => e.CategoryId == entry.CategoryId) == null)
                    {
                        setting.Add(entry);
                    }
                }

                // confirm the deserialized does in fact exist
                foreach (CategoryEntryOptions e in setting)
                {
                    // One unknown id in any entry rejects every saved entry, not just the bad one.
                    // Categories that are no longer in CategoryUI are not checked and are kept.
                    if (VariantUI.Get(e.DefaultVariantId) == null ||
                        ConditionUI.Get(e.DefaultConditionId) == null ||
                        LanguageUI.Get(e.DefaultLanguageId) == null)
                    {
                        useDefault = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.ReportError(Log, ex, "Unable to load CategoryEntryOptions from settings string", null);
                useDefault = true;
            }

            if (!useDefault)
            {
                return setting;
            }
            else
            {
                // bad setting, load from default
                return defaultSettings;
            }
        }

        /// <summary>
        /// Returns one entry per loaded category, in CategoryUI.Items order. Each
        /// GetDefaultForCategory call uses First(), so a category with no linked condition or
        /// language throws InvalidOperationException.
        /// </summary>
        public static IList<CategoryEntryOptions> LoadFromDefault()
        {
            List<CategoryEntryOptions> retVal = new List<CategoryEntryOptions>();

            foreach (Category e in CategoryUI.Items)
            {
                retVal.Add(new CategoryEntryOptions
                {
                    CategoryId = e.Id,
                    DefaultVariantId = VariantUI.GetDefaultForCategory(e.Id).Id,
                    DefaultConditionId = ConditionUI.GetDefaultForCategory(e.Id).Id,
                    DefaultLanguageId = LanguageUI.GetDefaultForCategory(e.Id).Id
                });
            }

            return retVal;
        }

        /// <summary>
        /// Builds the same defaults for a single id, without checking that the category exists in
        /// CategoryUI.
        /// </summary>
        public static CategoryEntryOptions LoadFromDefault(int categoryId)
        {
            return new CategoryEntryOptions
            {
                CategoryId = categoryId,
                DefaultVariantId = VariantUI.GetDefaultForCategory(categoryId).Id,
                DefaultConditionId = ConditionUI.GetDefaultForCategory(categoryId).Id,
                DefaultLanguageId = LanguageUI.GetDefaultForCategory(categoryId).Id
            };
        }
    }
}
