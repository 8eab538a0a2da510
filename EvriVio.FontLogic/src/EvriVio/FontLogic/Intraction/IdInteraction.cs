/*
 * Applies a font to the current InDesign selection by writing an ExtendScript file and launching
 * InDesign with it. FontInteractionWithId turns spaces in the font name into hyphens and wraps the
 * call so that any exception becomes an "Id-" message. FontInteractionWithIdScript finds the
 * InDesign executable through FontInteraction.SearchSoftwarePath, generates the script with a
 * fresh GUID token, starts the process, waits one second and then checks log.txt. The script
 * writes the token and an error text to log.txt only when something fails, so a file that starts
 * with the token means failure, and a missing or unrelated file counts as success. Every result is
 * a string prefixed "Id-".
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvriVio.FontLogic.Utils;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace EvriVio.FontLogic.Intraction
{
    public class IdInteraction
    {

        /// <summary>
        /// 生成换字脚本
        /// </summary>
        /// <param name="fontEngName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private static string InputIdScript(string fontEngName, string token, string resultPath)
        {
            // The script file name is fixed, so each run replaces the previous script.
            String exePath = Path.Combine(LocalTemp.GetToolPath(), "FontSwapIdScript1.jsx");
            // Deleting the old result stops a stale log.txt from being read after this run as if
            // InDesign had just written it. Both deletions share one try, so if deleting the
            // script throws, the log is not deleted.
            try
            {
                //如果本地已经存在文件，则先删除
                File.Delete(exePath);
                //如果本地原本存在换字失败的log文件，则先删除
                File.Delete(resultPath);
            }
            catch { }

            // FileMode.OpenOrCreate does not truncate the file, so the delete above matters: if an
            // older, longer script were still present, its trailing bytes would remain after the
            // new text.
            using (FileStream fs = new FileStream(exePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                StreamWriter sw = new StreamWriter(fs);

                sw.WriteLine("try{");
                sw.WriteLine("    ReplaceIdFont();");
                sw.WriteLine("}");
                sw.WriteLine("catch (e){");
                sw.WriteLine("    WriteMsgToFile(e);");
                sw.WriteLine("}");

                sw.WriteLine("function WriteMsgToFile(str){");
                // Backslashes in the Windows path are doubled so the path survives as a JavaScript
                // string literal, for example C:\app\log.txt becomes C:\\app\\log.txt inside the
                // script.
                sw.WriteLine("    var fileOut = new File(\"" + resultPath.Replace("\\", "\\\\") + "\");");
                sw.WriteLine("    fileOut.open(\"w\", \"TEXT\");");

                // The token is written before the message so the C# side can tell output from this
                // run apart from any other content of log.txt.
                sw.WriteLine("    fileOut.write(\"" + token + " \");");

                sw.WriteLine("    fileOut.write(str);");
                sw.WriteLine("    fileOut.close();");
                sw.WriteLine("}");

                sw.WriteLine("function ReplaceIdFont(){");
                sw.WriteLine("    if (app.documents.length != 0){");
                sw.WriteLine("      if (app.selection.length == 1){");
                // Text-like selections get the font applied directly, a whole TextFrame is handled
                // paragraph by paragraph, and any other object type is reported as having no text.
                sw.WriteLine("          switch (app.selection[0].constructor.name){");
                sw.WriteLine("                case \"InsertionPoint\":"); //文字游标
                sw.WriteLine("                case \"Character\":");     //文字
                sw.WriteLine("                case \"Word\":");         //文字块
                sw.WriteLine("                case \"TextStyleRange\":");
                sw.WriteLine("                case \"Line\":");
                sw.WriteLine("                case \"Paragraph\":");    //段落
                sw.WriteLine("                case \"TextColumn\":");
                sw.WriteLine("                case \"Text\":");        //文本
                sw.WriteLine("                case \"Story\":");
                sw.WriteLine("                    var text = app.selection[0];");
                sw.WriteLine("                    text.appliedFont = \"" + fontEngName + "\";");              
                sw.WriteLine("                    break;");
                sw.WriteLine("                case \"TextFrame\":");
                sw.WriteLine("                    var t = app.selection[0];");
                sw.WriteLine("                    for (var j = 0; j < t.paragraphs.length; j++){");
                sw.WriteLine("                        var p = t.paragraphs[j];");
                sw.WriteLine("                        p.appliedFont = \"" + fontEngName + "\"; ");
                sw.WriteLine("                    }");
                sw.WriteLine("                    break;");
                sw.WriteLine("                default:");
                sw.WriteLine("                    WriteMsgToFile(\"选中内容是\" + app.selection[0].constructor.name + \"没有文本\");");//名字不对的处理
                sw.WriteLine("                    break;");
                sw.WriteLine("            }");
                sw.WriteLine("        }");
                // No selection, or no document open, is written to the result file as an error.
                sw.WriteLine("        else{");
                sw.WriteLine("            WriteMsgToFile(\"没选中文本\");");
                sw.WriteLine("        }");
                sw.WriteLine("    }");
                sw.WriteLine("    else{");
                sw.WriteLine("        WriteMsgToFile(\"没有打开文档\");");
                sw.WriteLine("    }");
                sw.WriteLine("}");
                sw.Close();
                sw.Dispose();
            }

            return exePath;
        }

        /// <summary>
        ///  通过脚本交互换字
        /// </summary>
        /// <param name="fontEngName">ID字体英文名</param>
        /// <param name="handle">窗口Handle</param>
        /// <param name="trytimes">尝试次数</param>
        /// <returns></returns>
        public static string FontInteractionWithIdScript(string fontEngName, IntPtr handle, int trytimes = 1)
        {
            string str = "";
            string idPath = FontInteraction.SearchSoftwarePath("InDesign", handle, ref str);
            if (string.IsNullOrEmpty(idPath))
                return "Id-没找到Id软件目录  " + str;

            string token = Guid.NewGuid().ToString();
            string resultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            string psScriptPath = InputIdScript(fontEngName, token, resultPath);

            // The launch is not awaited, so the fixed one-second sleep below is the only window in
            // which a script failure can be seen; an error written later is missed and the call
            // reports success.
            Process.Start("\"" + idPath + "\"", "-r \"" + psScriptPath + "\"");

            System.Threading.Thread.Sleep(1000);

            //启动程序读取m_resultPath
            if (File.Exists(resultPath))
            {
                string result = File.ReadAllText(resultPath, Encoding.Default);
                try
                {
                    File.Delete(resultPath);
                }
                catch { }
                // On a tokened failure, the first attempt retries once with trytimes 2, which
                // regenerates the script with a new token; a second failure is returned with the
                // log text appended.
                if (result.StartsWith(token))
                {
                    if (trytimes == 1)
                    {
                        return FontInteractionWithIdScript(fontEngName, handle, 2);//最多再试1次
                    }
                    return "Id-脚本执行错误 " + result.Remove(0, token.Length - 1);
                }
            }

            // Success is also returned when log.txt is absent or does not begin with this run's
            // token.
            return "Id-" + CompleteInteractionType.Success;
        }

        /// <summary>
        /// 通过脚本交互换字
        /// </summary>
        /// <param name="fontEngName">ID字体英文名</param>
        /// <param name="handle">窗口Handle</param>
        /// <returns></returns>
        public static string FontInteractionWithId(string fontEngName, IntPtr handle)
        {
                try
                {
                    // Spaces become hyphens before the name is embedded in the script, for example
                    // "Foo Bar" becomes "Foo-Bar".
                    fontEngName = fontEngName.Replace(" ", "-");//ID中防止
                    return FontInteractionWithIdScript(fontEngName, handle);
                }
                catch (Exception ex) { return "Id-换字失败，原因：" + ex.ToString(); }
        }


    }
}
