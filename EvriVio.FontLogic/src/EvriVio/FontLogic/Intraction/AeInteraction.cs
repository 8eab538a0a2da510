/*
 * Sets a font on the selected text layers of After Effects by writing an ExtendScript file and
 * starting AfterFX with `-r` and that script. FontInteractionWithAe swaps spaces for hyphens and
 * turns any exception into a message. FontInteractionWithAeScript finds the executable and builds
 * the script with InputAeScript, passing a fresh GUID token and a result-file path. It then starts
 * the program and reads the result file after one second. A result starting with the token is an
 * error written by the script's catch block, and it triggers exactly one retry before the error is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace EvriVio.FontLogic.Intraction
{
    public class AeInteraction
    {
        /// <summary>
        /// jsx脚本
        /// </summary>
        private static string InputAeScript(string psName, string token, string resultPath)
        {
            string scriptPath = System.IO.Path.Combine(Utils.LocalTemp.GetToolPath(), "FontToolAeScript.jsx");
            // Backslashes are doubled first, then quotes escaped, so the name fits inside a
            // JavaScript double-quoted literal: `a"b\c` becomes `a\"b\\c`.
            string escapedName = psName.Replace("\\", "\\\\").Replace("\"", "\\\"");
            try
            {
                // Removing the old result file keeps an error from an earlier run from being read
                // as this run's outcome; failed deletes are ignored.
                System.IO.File.Delete(scriptPath);
                System.IO.File.Delete(resultPath);
            }
            catch { }
            using (FileStream objFileStream = new FileStream(scriptPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                StreamWriter objStreamWriter = new StreamWriter(objFileStream);
                objStreamWriter.WriteLine("function setFont(str)");
                objStreamWriter.WriteLine("{");
                objStreamWriter.WriteLine("    var composition = app.project.activeItem;");
                // ExtendScript layer indices start at 1, so the loop runs from 1 through numLayers
                // inclusive.
                objStreamWriter.WriteLine("    for (index = 1; index <= composition.numLayers; index++)");
                objStreamWriter.WriteLine("    {");
                objStreamWriter.WriteLine("        if (composition.layer(index).selected)");
                objStreamWriter.WriteLine("        {");
                objStreamWriter.WriteLine("            var textProp = composition.layer(index).property(\"Source Text\");");
                // A selected layer without a Source Text property stops the script with an alert,
                // but layers already changed earlier in the loop keep the new font.
                objStreamWriter.WriteLine("            if (textProp == null)");
                objStreamWriter.WriteLine("            {");
                objStreamWriter.WriteLine("                alert(\"请选择文字图层\");");
                objStreamWriter.WriteLine("                return;");
                objStreamWriter.WriteLine("            }");
                objStreamWriter.WriteLine("            var textDocument = textProp.value;");
                objStreamWriter.WriteLine("            textDocument.font = str;");
                objStreamWriter.WriteLine("            textProp.setValue(textDocument);");
                objStreamWriter.WriteLine("        }");
                objStreamWriter.WriteLine("    }");
                objStreamWriter.WriteLine("}");
                objStreamWriter.WriteLine("try");
                objStreamWriter.WriteLine("{");
                // Any exception thrown while setting the font lands in the catch below, which is
                // the only place the result file gets written.
                objStreamWriter.WriteLine(" setFont(\"" + escapedName + "\")");
                objStreamWriter.WriteLine("}");
                objStreamWriter.WriteLine("catch(e){");
                // Backslashes in the result path are doubled so the Windows path survives as a
                // JavaScript string literal.
                objStreamWriter.WriteLine("var fileOut = new File(\"" + resultPath.Replace("\\", "\\\\") + "\");");
                objStreamWriter.WriteLine("fileOut.open(\"w\", \"TEXT\");");
                // The token plus a space goes first, so the C# side can tell this file came from
                // the current run via StartsWith(token).
                objStreamWriter.WriteLine("fileOut.write(\"" + token + " \");");
                objStreamWriter.WriteLine("fileOut.write(e);");
                objStreamWriter.WriteLine("fileOut.close();");
                objStreamWriter.WriteLine("}");
                objStreamWriter.Close();
            }
            return scriptPath;
        }
        /// <summary>
        /// bat 脚本
        /// </summary>
        private static string InputAeBat(string aePath, string scriptPath)
        {
            string batPath = System.IO.Path.Combine(Utils.LocalTemp.GetToolPath(), "FontToolAeScript.bat");
            try
            {
                System.IO.File.Delete(batPath);
            }
            catch { }
            using (FileStream objFileStream = new FileStream(batPath, FileMode.Create))
            {
                StreamWriter objStreamWriter = new StreamWriter(objFileStream, Encoding.Default);
                objStreamWriter.WriteLine("C:");
                // Strips "AfterFX.exe" from the path to get its folder for cd, after the `C:` line
                // has made drive C current.
                objStreamWriter.WriteLine("cd " + aePath.Replace("AfterFX.exe", ""));
                objStreamWriter.WriteLine("AfterFX -r \"" + scriptPath + "\"");
                objStreamWriter.WriteLine("");
                objStreamWriter.Close();
                objFileStream.Close();
            }
            return batPath;
        }
        /// <summary>
        /// 与ae交互换字
        /// </summary>
        public static string FontInteractionWithAeScript(string psName, IntPtr handle, int trytimes = 1)
        {
            string errorMsg = "";
            // szFile is used as the executable path, since ".exe" is stripped from it below; an
            // empty result returns early with errorMsg appended.
            string szFile = FontInteraction.SearchSoftwarePath("AfterFX", handle, ref errorMsg);

            if (string.IsNullOrEmpty(szFile))
                return "Ae-没找到ae软件目录  " + errorMsg;
            // A new GUID per call means a result file left by another run cannot match this
            // attempt.
            string token = Guid.NewGuid().ToString();
            string resultPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            string scriptPath = InputAeScript(psName, token, resultPath);
            // The process is started without waiting for it; the program is launched by its quoted
            // path minus ".exe", with `-r` and the script path.
            System.Diagnostics.Process.Start("\"" + szFile.Replace(".exe", "") + "\"", "-r \"" + scriptPath + "\"");
            // The script gets a fixed one-second window; if no result file exists after it, the
            // call reports success.
            Thread.Sleep(1000);
            if (File.Exists(resultPath))
            {
                string tr = System.IO.File.ReadAllText(resultPath, Encoding.Default);
                try
                {
                    System.IO.File.Delete(resultPath);
                }
                catch { }
                if (tr.StartsWith(token))
                {
                    // The first failure calls this method again with trytimes 2, so at most two
                    // attempts run and the second one's error is returned.
                    if (trytimes == 1)
                    {
                        return FontInteractionWithAeScript(psName, handle, 2);
                    }
                    // Drops the first token.Length - 1 characters of the file text before adding
                    // it to the message.
                    return "Ae-脚本执行错误 " + tr.Remove(0, token.Length - 1);
                }
            }
            return "Ae-Success";
        }
        /// <summary>
        /// 与ae交互按钮事件
        /// </summary>
        public static string FontInteractionWithAe(string psName, IntPtr handle)
        {
            try
            {
                // Example: "Source Sans" becomes "Source-Sans" before it is passed to the script.
                psName = psName.Replace(" ", "-");
                return FontInteractionWithAeScript(psName, handle);
            }
            catch (Exception ex)
            {
                return "Ae-换字失败，原因：" + ex.ToString();
            }
        }
    }
}
