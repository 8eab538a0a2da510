/*
 * Reads and edits a JSON settings file in a resources folder under the application base directory,
 * and checks whether that file and a client config file beside the program exist. Every read and
 * write starts with GetFileInfoFromElectron, which returns the whole file text, or an empty string
 * when the file is absent. The setters parse that text into a JObject, overwrite or add keys, and
 * write the object back over the entire file. Errors are logged rather than thrown, so callers get
 * no sign that a write failed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using EvriVio.FontLogic.Utils;
using System.Windows.Forms;

namespace EvriVio.Update.Entity
{
    public class PackageConfig
    {
        /// <summary>
        /// Both paths are fixed once from the base directory, so a file kept anywhere else is not
        /// found.
        /// </summary>
        private static string _jsonPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "packageConfig.json");
        private static string _evriVioPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe.config");

        /// <summary>
        /// Only the presence of the JSON file decides the answer; its content is not read.
        /// </summary>
        public static bool IsElectronSoftware()
        {
            return File.Exists(_jsonPath);
        }

        public static bool HasEvriVioProgram()
        {
            return File.Exists(_evriVioPath);
        }

        /// <summary>
        /// A missing file gives an empty string, and the callers treat that the same as text that
        /// cannot be parsed.
        /// </summary>
        private static string GetFileInfoFromElectron()
        {
            if (File.Exists(_jsonPath))
            {
                string text = File.ReadAllText(_jsonPath);
                return text;
            }
            return ("");
        }
        /// <summary>
        /// Any failure, such as a missing file, bad JSON or an absent key, returns an empty string,
        /// so callers cannot tell an empty value from a missing one.
        /// </summary>
        public static string GetValue(string keyName)
        {
            try
            {
                string fileInfo = GetFileInfoFromElectron();
                Newtonsoft.Json.Linq.JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(fileInfo);
                if (jsonObj == null)
                {
                    return "";
                }
                else if (jsonObj[keyName] == null)
                {
                    return "";
                }
                return Convert.ToString(jsonObj[keyName]);
            }
            catch
            {
                return ("");
            }
        }
        public static void SetValues(Dictionary<string, string> dic)
        {
            try
            {
                string fileInfo = GetFileInfoFromElectron();
                Newtonsoft.Json.Linq.JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(fileInfo);
                // Without an existing, parseable file nothing is written, so this method never
                // creates the file.
                if (jsonObj == null)
                {
                    return;
                }

                // Existing keys are overwritten and new ones appended, and each value is stored as
                // a JSON string; for example, {"a":1} with a="2" becomes {"a":"2"}.
                foreach (var _key in dic.Keys)
                {
                    if (jsonObj[_key] != null)
                    {
                        jsonObj[_key] = dic[_key];
                    }
                    else
                    {
                        jsonObj.Add(_key, dic[_key]);
                    }
                }
                // The whole file is rewritten, so its original formatting is replaced by the
                // JObject's own text output.
                File.WriteAllText(_jsonPath, jsonObj.ToString());
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "修改Package文件错误", "更新程序", ErrorLevel.Error, "", "");
            }
        }
        /// <summary>
        /// 一次性更改多个属性
        /// </summary>
        /// <param name="values"></param>
        public static void SetValues(string[,] values)
        {
            try
            {
                string fileInfo = GetFileInfoFromElectron();
                Newtonsoft.Json.Linq.JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(fileInfo);
                if (jsonObj == null)
                {
                    return;
                }
                // Row i holds a key in column 0 and its value in column 1; for example,
                // {{"a","1"},{"b","2"}} sets a and b in one write, and a later row with the same
                // key wins.
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    if (jsonObj[values[i, 0]] != null)
                    {
                        jsonObj[values[i, 0]] = values[i, 1];
                    }
                    else
                    {
                        jsonObj.Add(values[i, 0], values[i, 1]);
                    }
                }
                File.WriteAllText(_jsonPath, jsonObj.ToString());
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "修改Package文件错误", "更新程序", ErrorLevel.Error, "", "");
            }
        }
        /// <summary>
        /// 修改属性的值
        /// </summary>
        /// <param name="aKey"></param>
        /// <param name="aValue"></param>
        public static void SetValue(string aKey, string aValue)
        {
            try
            {
                string fileInfo = GetFileInfoFromElectron();
                Newtonsoft.Json.Linq.JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(fileInfo);
                if (jsonObj[aKey] != null)
                {
                    jsonObj[aKey] = aValue;
                }
                else
                {
                    jsonObj.Add(aKey, aValue);
                }
                // As in the other setters, the new text replaces the file in full, and any
                // exception is only logged.
                File.WriteAllText(_jsonPath, jsonObj.ToString());
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "修改Package文件错误", "更新程序", ErrorLevel.Error, "", "");
            }
        }

      
    }
}
