/*
 * Reads and writes appSettings entries in the configuration of EvriVio.Client.exe in the
 * application base directory. It also patches that file's runtime section so that an
 * enforceFIPSPolicy element exists with enabled set to false. GetValue and SetValue reopen the
 * configuration through OpenConfig on every call, so each call sees the file as it is now on disk.
 * FIPSCompatible edits the raw XML with LINQ to XML instead of the Configuration API, and it
 * writes the file only when it changed something.
 */
using System;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace EvriVio.FontLogic.Info
{
    public class AppConfig
    {
        static AppConfig()
        {
        }

        /// <summary>
        /// OpenExeConfiguration appends ".config" to the given path, so this opens
        /// EvriVio.Client.exe.config, the same file that FIPSCompatible edits directly.
        /// </summary>
        static Configuration OpenConfig()
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe");
            Configuration config = ConfigurationManager.OpenExeConfiguration(exePath);
            return config;
        }


        /// <summary>
        /// 读取配置
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static string GetValue(string keyName)
        {
            Configuration config = OpenConfig();
            // A missing key yields an empty string rather than null, so callers cannot tell an
            // absent key from one stored with an empty value.
            if (config.AppSettings.Settings.AllKeys.Contains(keyName))
                return config.AppSettings.Settings[keyName].Value;
            else
                return "";
        }

        /// <summary>
        /// 设置配置
        /// </summary>
        /// <param name="aKey"></param>
        /// <param name="aValue"></param>
        public static void SetValue(string aKey, string aValue)
        {
            Configuration config = OpenConfig();
            // The indexer returns null for an absent key, which sends control to the add branch;
            // an existing key is overwritten in place.
            if (config.AppSettings.Settings[aKey] != null)
            {
                config.AppSettings.Settings[aKey].Value = aValue;
            }
            else
            {
                // If the application setting [aKey] does not exist, a new one is created.
                AppSettingsSection appsetingsection = (AppSettingsSection)config.GetSection("appSettings");
                appsetingsection.Settings.Add(aKey, aValue);
            }
            // ConfigurationSaveMode.Modified writes back only changed settings; the save must come
            // before the refresh below, or the reloaded section would still hold the old values.
            config.Save(ConfigurationSaveMode.Modified);

            // Reload the application configuration to reflect the updates
            ConfigurationManager.RefreshSection("appSettings");
        }


        /// <summary>
        /// Builds whichever of runtime and enforceFIPSPolicy is missing and saves in each branch
        /// that changes something. When the attribute already reads "false", the file is left
        /// untouched. The configuration root element is assumed to exist, and XDocument.Load throws
        /// if the file is absent.
        /// </summary>
        public static void FIPSCompatible()
        {

            ////加上FIPs支持
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe.config");

            XDocument doc = XDocument.Load(exePath);

            XElement xElement = doc.Element("configuration");

            XElement xs = xElement.Element("runtime");

            if (xs == null)
            {
                xs = new XElement("runtime");

                XElement xp = new XElement("enforceFIPSPolicy", new XAttribute("enabled", "false"));
                xs.Add(xp);

                xElement.Add(xs);
                doc.Save(exePath);
            }
            else
            {
                XElement xt = xs.Element("enforceFIPSPolicy");
                if (xt == null)
                {
                    xt = new XElement("enforceFIPSPolicy", new XAttribute("enabled", "false"));
                    xs.Add(xt);

                    doc.Save(exePath);
                }
                else
                {
                    // A missing attribute, or any value other than exactly "false" (for example
                    // "False" or "true"), is rewritten, because the string comparison is
                    // case-sensitive.
                    if (xt.Attribute("enabled") == null || xt.Attribute("enabled").Value != "false")
                    {
                        xt.SetAttributeValue("enabled", "false");

                        doc.Save(exePath);
                    }
                }
            }
        }
    }
}
