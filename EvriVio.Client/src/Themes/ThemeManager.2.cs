/*
 * Swaps the application theme: it finds the merged resource dictionary that defines
 * WindowBackgroundColor and replaces it with a dictionary loaded from the given URI.
 */
using EvriVio.Client.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvriVio.Client.Themes
{
    class ThemeManager
    {
        private static ResourceDictionary GetThemeResourceDictionary()
        {
            return (from dictionary in Application.Current.Resources.MergedDictionaries
                    where dictionary.Contains("WindowBackgroundColor")
                    select dictionary).FirstOrDefault();
        }

        public static void SetThemeSource(Uri source)
        {
            ResourceDictionary d = GetThemeResourceDictionary();
            var col = Application.Current.Resources.MergedDictionaries;
            // The new dictionary is added before the old one is removed. If no dictionary held the
            // key, d is null and the new one is just appended.
            col.Add(new ResourceDictionary() { Source = source });
            if (d != null)
            {
                col.Remove(d);
            }
        }
    }
}
