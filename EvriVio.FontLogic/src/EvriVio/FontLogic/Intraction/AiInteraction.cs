/*
 * Sets a font on selected Illustrator text, first through COM automation and then, on any failure,
 * through a generated ExtendScript. FontInteractionWithAi attaches to the running Illustrator and
 * applies the font to the first selected text frame. If attaching, reading the active document or
 * applying the font throws, it calls FontInteractionWithAiScript. That method writes a JSX with
 * InputAiScript and runs it through FontInteraction.RunCmdByShell. It then uses the same scheme as
 * the After Effects path: a GUID token in log.txt under the app base directory, a one-second wait,
 * and one retry.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace EvriVio.FontLogic.Intraction
{
    public class AiInteraction
    {
        private static string InputAiScript(string psName, string token, string resultPath)
        {
            string scriptPath = System.IO.Path.Combine(Utils.LocalTemp.GetToolPath(), "FontToolAiScript.jsx");
            // Doubling backslashes before escaping quotes keeps the name valid inside the
            // JavaScript string literal in both font lookups.
            string escapedName = psName.Replace("\\", "\\\\").Replace("\"", "\\\"");
            try
            {
                System.IO.File.Delete(scriptPath);
                System.IO.File.Delete(resultPath);
            }
            catch { }
            using (FileStream objFileStream = new FileStream(scriptPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                StreamWriter objStreamWriter = new StreamWriter(objFileStream);
                objStreamWriter.WriteLine("function Main()");
                objStreamWriter.WriteLine("{");
                objStreamWriter.WriteLine("    var doc = app.activeDocument;");
                objStreamWriter.WriteLine("    for (var i = 0; i < doc.textFrames.length; i++)");
                objStreamWriter.WriteLine("    {");
                objStreamWriter.WriteLine("        var t = doc.textFrames[i];");
                objStreamWriter.WriteLine("        if (t.selected)");
                objStreamWriter.WriteLine("        {");
                objStreamWriter.WriteLine("            var sec = t.textSelection;");
                // When part of a frame's text is selected, only that range changes and the `break`
                // ends the whole loop.
                objStreamWriter.WriteLine("            if (sec.length > 0 && sec[0].contents.length > 0)");
                objStreamWriter.WriteLine("            {");
                objStreamWriter.WriteLine("                sec[0].characterAttributes.textFont = app.textFonts[\"" + escapedName + "\"]; ");
                objStreamWriter.WriteLine("                break;");
                objStreamWriter.WriteLine("            }");
                // Otherwise the whole frame changes and the loop goes on, so in the script every
                // selected frame gets the font, while the COM path stops after the first.
                objStreamWriter.WriteLine("            t.textRange.characterAttributes.textFont = app.textFonts[\"" + escapedName + "\"]; ");
                objStreamWriter.WriteLine("        }");
                objStreamWriter.WriteLine("    }");
                objStreamWriter.WriteLine("};");
                // Wrapping Main in try means any exception it raises is written, after the token,
                // to the result file that the C# side inspects.
                objStreamWriter.WriteLine("try{");
                objStreamWriter.WriteLine("Main();");
                objStreamWriter.WriteLine("}");
                objStreamWriter.WriteLine("catch(e){");
                objStreamWriter.WriteLine("var fileOut = new File(\"" + resultPath.Replace("\\", "\\\\") + "\");");
                objStreamWriter.WriteLine("fileOut.open(\"w\", \"TEXT\");");
                objStreamWriter.WriteLine("fileOut.write(\"" + token + " \");");
                objStreamWriter.WriteLine("fileOut.write(e);");
                objStreamWriter.WriteLine("fileOut.close();");
                objStreamWriter.WriteLine("}");
                objStreamWriter.Close();
            }
            return scriptPath;
        }

        /// <summary>
        /// 与ai交互换字
        /// </summary>
        public static string FontInteractionWithAiScript(string psName, IntPtr handle, int trytimes = 1)
        {
            string errorMsg = "";
            string szFile = FontInteraction.SearchSoftwarePath("Illustrator", handle, ref errorMsg);
            if (string.IsNullOrEmpty(szFile))
                return "Ai-没找到ai软件目录  " + errorMsg;
            // A fresh token per attempt keeps a leftover result file from being taken as this
            // attempt's failure.
            string token = Guid.NewGuid().ToString();
            string resultPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            string scriptPath = InputAiScript(psName, token, resultPath);

            // RefreshSoftware runs only on the first attempt, so the retry just reruns the script.
            if (trytimes == 1)
                FontInteraction.RefreshSoftware(szFile);
            FontInteraction.RunCmdByShell(szFile, scriptPath);
            // With only one second to wait, a missing result file is taken as success.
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
                    // One retry: the recursive call passes trytimes 2, and a second failure
                    // returns the script's error text.
                    if (trytimes == 1)
                    {
                        return FontInteractionWithAiScript(psName, handle, 2);
                    }
                    return "Ai-脚本执行错误 " + tr.Remove(0, token.Length - 1);
                }
            }
            return "Ai-Success";
        }
        /// <summary>
        /// 与ai交互按钮事件
        /// </summary>
        public static string FontInteractionWithAi(string psName, IntPtr handle)
        {
            // Spaces become hyphens, and both the COM lookup and the script path use that form,
            // e.g. "Myriad Pro" as "Myriad-Pro".
            psName = psName.Replace(" ", "-");
            object illustratorHwnd = null;
            Illustrator.Application apptest = null;
            Illustrator.Document docTest = null;
            try
            {
                // GetActiveObject throws when no Illustrator instance is registered as running,
                // and that leads straight to the script path.
                illustratorHwnd = Marshal.GetActiveObject("Illustrator.Application");
            }
            catch (Exception ex)
            {
                try
                {
                    return FontInteractionWithAiScript(psName, handle, 1);
                }
                catch (Exception ex1)
                {
                    return "Ai-GetActiveObject没找到 " + ex.ToString() + " Ai-脚本执行错误 " + ex1.ToString();
                }
            }
            try
            {
                // If the `as` cast gives null, reading ActiveDocument throws and the catch still
                // falls back to the script.
                apptest = illustratorHwnd as Illustrator.Application;
                docTest = apptest.ActiveDocument;

            }
            catch (Exception ex)
            {
                try
                {
                    return FontInteractionWithAiScript(psName, handle, 1);
                }
                catch (Exception ex1)
                {
                    return "Ai-没有文档" + ex.ToString() + "  Ai-脚本执行错误 " + ex1.ToString();
                }
            }

            try
            {
                // Tracks whether any frame was selected, so "no selection" returns a message
                // instead of success and skips the script fallback.
                bool hadFindTextFrame = false;
                foreach (Illustrator.TextFrame tr in docTest.TextFrames)
                {
                    if (tr.Selected)
                    {
                        hadFindTextFrame = true;
                        // A null TextSelection makes Count() throw, which sends the call to the
                        // script fallback below.
                        object[] texts = tr.TextSelection as object[];
                        if (texts.Count() > 0)
                        {
                            Illustrator.TextRange hassel = texts[0] as Illustrator.TextRange;
                            // A selected range with content gets the font alone; otherwise the
                            // frame's full text range gets it, and either way only this first
                            // selected frame changes.
                            if (hassel.Contents.Length > 0)
                            {
                                hassel.CharacterAttributes.TextFont = apptest.TextFonts[psName];
                                break;
                            }
                        }
                        tr.TextRange.CharacterAttributes.TextFont = apptest.TextFonts[psName];
                        break;
                    }
                }

                if (!hadFindTextFrame)
                {
                    return "Ai-未选中文字";
                }
                return "Ai-Success";
            }
            catch (Exception ex)
            {
                // Any COM failure while applying the font, such as a failed font lookup, retries
                // through the script; if that also throws, both exceptions go into the message.
                try
                {
                    return FontInteractionWithAiScript(psName, handle, 1);
                }
                catch (Exception ex1)
                {
                    return "Ai-换字失败 " + ex.ToString() + "  Ai-脚本执行错误 " + ex1.ToString();
                }
            }
        }

    }
}
