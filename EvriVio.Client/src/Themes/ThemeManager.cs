/*
 * Switches the application's theme by finding the merged resource dictionary that defines
 * WindowBackgroundColor, adding a new dictionary from the given source, and then removing the old
 * one.
 */
using System;
using System.Linq;
using System.Windows;

namespace EvriVio.Client.Themes
{
    internal class ThemeManager
    {
        /// <summary>
        ///     获取现在的主题
        /// </summary>
        /// <returns></returns>
        private static ResourceDictionary GetThemeResourceDictionary()
        {
            // Takes the first merged dictionary holding that key, or null when none does.
            return System.Windows.Application.Current.Resources.MergedDictionaries
                .Where(dictionary => dictionary.Contains("WindowBackgroundColor")).FirstOrDefault();
        }

        public static void SetThemeSource(Uri source)
        {
            //先获取现在主题
            var currentTheme = GetThemeResourceDictionary();

            var resources = System.Windows.Application.Current.Resources.MergedDictionaries;

            //设置你新的主题
            resources.Add(new ResourceDictionary {Source = source});

            //移除前一个主题
            if (currentTheme != null)
            {
                resources.Remove(currentTheme);
            }
        }
    }
}
