/*
 * Sets the font of the active text layer in Photoshop, trying COM automation first and falling
 * back to a generated ExtendScript run through FontInteraction.RunCmdByShell.
 * FontInteractionWithPs attaches to the running Photoshop.Application. If attaching, reaching the
 * active document, or an unexpected step fails, it switches to FontInteractionWithPsScript; a
 * missing layer or a non-text layer returns an error directly. The script route follows the same
 * token protocol as the InDesign one: a GUID is embedded in the script, log.txt is cleared, the
 * script writes the token and the error only on failure, and after a one-second wait a log
 * starting with the token means failure. Both script builders write to FontSwapPsScript.jsx, and
 * FontInteractionWithPsScript generates its script with InputPsScript. Every result is a string
 * prefixed "Ps-".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Photoshop;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using EvriVio.FontLogic.Utils;

namespace EvriVio.FontLogic.Intraction
{
    public class PsInteraction
    {
        /// <summary>
        /// 生成换字脚本
        /// </summary>
        /// <param name="psName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private static string InputPsScript2(string psName, string token, string resultPath)
        {
            String exePath = Path.Combine(LocalTemp.GetToolPath(), "FontSwapPsScript.jsx");
            try
            {
                //如果本地已经存在文件，则先删除
                File.Delete(exePath);
                //如果本地原本存在换字失败的log文件，则先删除
                File.Delete(resultPath);
            }
            catch { }

            using (FileStream fs = new FileStream(exePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                StreamWriter sw = new StreamWriter(fs);


                sw.WriteLine("try{");
                sw.WriteLine("var ref = new ActionReference();");
                sw.WriteLine("var keyTargetLayers = app.stringIDToTypeID('targetLayers');");
                sw.WriteLine("ref.putProperty(app.charIDToTypeID('Prpr'), keyTargetLayers);");
                sw.WriteLine("ref.putEnumerated(app.charIDToTypeID('Dcmn'), app.charIDToTypeID('Ordn'), app.charIDToTypeID('Trgt'));");
                sw.WriteLine("var desc = executeActionGet(ref );");
                sw.WriteLine("if (desc.hasKey(keyTargetLayers))");
                sw.WriteLine("{");
                sw.WriteLine("    var layersList = desc.getList(keyTargetLayers);");
                sw.WriteLine("    for (var i = 0; i < layersList.count; i++)");
                sw.WriteLine("    {");
                sw.WriteLine("        var listRef = layersList.getReference(i);");
                // Maps the Action Manager index to an artLayers position counted from the other
                // end; for example, with 5 art layers and getIndex() returning 1, the layer used
                // is artLayers[3].
                sw.WriteLine("        var index = activeDocument.artLayers.length - (listRef.getIndex() + 1);");
                sw.WriteLine("        var lay = activeDocument.artLayers[index];");
                sw.WriteLine("        if (lay.kind == LayerKind.TEXT)");

                sw.WriteLine("        { lay.textItem.font = \"" + psName + "\"; }");
                sw.WriteLine("    }");
                sw.WriteLine("}");
                sw.WriteLine("}");//try

                sw.WriteLine("catch(e){");  //有文档没选文字图层

                // Backslashes are doubled so the Windows path survives inside the JavaScript
                // string literal.
                sw.WriteLine("var fileOut = new File(\"" + resultPath.Replace("\\", "\\\\") + "\");");
                sw.WriteLine("fileOut.open(\"w\", \"TEXT\");");
                sw.WriteLine("fileOut.write(\"" + token + " \");");

                sw.WriteLine("fileOut.write(e);");
                sw.WriteLine("fileOut.close();");
                sw.WriteLine("alert(e);");
                sw.WriteLine("}"); //catch
                sw.Close();

            }

            return exePath;
        }

        /// <summary>
        /// 生成换字脚本
        /// </summary>
        /// <param name="psName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private static string InputPsScript(string psName, string token, string resultPath)
        {
            String exePath = Path.Combine(LocalTemp.GetToolPath(), "FontSwapPsScript.jsx");
            try
            {
                //如果本地已经存在文件，则先删除
                File.Delete(exePath);
                //如果本地原本存在换字失败的log文件，则先删除
                File.Delete(resultPath);
            }
            catch { }

            // OpenOrCreate does not truncate the file, so this relies on the delete above having
            // removed the previous script.
            using (FileStream fs = new FileStream(exePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                StreamWriter sw = new StreamWriter(fs);

                sw.WriteLine("try{");
                sw.WriteLine("activeDocument.activeLayer.textItem.font = \"" + psName + "\";");
                sw.WriteLine("}"); //try
                sw.WriteLine("catch(e2)");
                sw.WriteLine("{");
                sw.WriteLine("try");
                sw.WriteLine("{");
                sw.WriteLine("var content = activeDocument.activeLayer.textItem.contents;");
                sw.WriteLine("activeDocument.activeLayer.textItem.contents = content;");
                sw.WriteLine("activeDocument.activeLayer.textItem.font = \"" + psName + "\";");
                sw.WriteLine("}"); //try

                sw.WriteLine("catch(e){");  //有文档没选文字图层

                sw.WriteLine("var fileOut = new File(\"" + resultPath.Replace("\\", "\\\\") + "\");");
                sw.WriteLine("fileOut.open(\"w\", \"TEXT\");");

                sw.WriteLine("fileOut.write(\"" + token + " \");");

                sw.WriteLine("fileOut.write(e);");
                sw.WriteLine("fileOut.close();");
                sw.WriteLine("alert(e);");
                sw.WriteLine("}"); //try

                sw.WriteLine("}"); //catch2
                sw.Close();
            }

            return exePath;
        }

        /// <summary>
        /// 通过脚本交互换字
        /// </summary>
        /// <param name="psName"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static string FontInteractionWithPsScript(string psName, IntPtr handle)
        {
            string str="";
            string psPath = FontInteraction.SearchSoftwarePath("Photoshop",handle,ref str);
            if (string.IsNullOrEmpty(psPath))
                return "Ps-没找到ps软件目录  " + str;

            string token = Guid.NewGuid().ToString();
            string resultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

            string psScriptPath = InputPsScript(psName, token, resultPath);

            // RunCmdByShell receives the Photoshop path and the script path; the one-second sleep
            // that follows is the only window in which a script failure can be seen.
            FontInteraction.RunCmdByShell(psPath, psScriptPath);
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
                // A log without this run's token, or no log at all, counts as success; a tokened
                // log is returned with its text appended.
                if (result.StartsWith(token))
                {
                    return "Ps-脚本执行错误 " + result.Remove(0, token.Length - 1);
                }
            }

            return "Ps-" + CompleteInteractionType.Success;
        }

        /// <summary>
        /// 通过COM接口交互换字
        /// </summary>
        /// <param name="psName"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static string FontInteractionWithPs(string psName, IntPtr handle)
        {
            try
            {
                object obj = null;
                Photoshop.Application ps = null;
                Photoshop.Document doc = null;
                ArtLayer layer = null;
                TextItem text = null;
                try
                {
                    // Attaches to a running Photoshop only. If none is registered, the script
                    // route is tried instead, and any exception from it is combined with the COM
                    // error into one message.
                    obj = Marshal.GetActiveObject("Photoshop.Application");
                }
                catch (Exception ex)
                {
                    try
                    {
                        return FontInteractionWithPsScript(psName, handle);
                    }
                    catch (Exception ex2)
                    {
                        return "Ps-GetActiveObject没找到 " + ex.ToString() +  " Ps-脚本执行错误 "+ ex2.ToString();//封装层用关键字匹配
                    }

                }
                try
                {


                    // The as cast yields null for an incompatible object; ps.ActiveDocument then
                    // throws, and control reaches the same script fallback as a missing document.
                    ps = obj as Photoshop.Application;
                    doc = ps.ActiveDocument;
                }
                catch (Exception ex)
                {
                    try
                    {
                        return FontInteractionWithPsScript(psName, handle);
                    }
                    catch (Exception ex2)
                    {
                        return "Ps-没有文档" + ex.ToString() + "  Ps-脚本执行错误 "+ ex2.ToString();
                    }

                }


                // Unlike the failures above, a missing layer or a non-text layer returns at once
                // without trying the script route.
                try
                {
                    layer = (ArtLayer)doc.ActiveLayer;
                }
                catch
                {
                    return "Ps-未选中图层";
                }

                try
                {
                    text = layer.TextItem;
                }
                catch
                {
                    return "Ps-选中的图层不是文字图层";
                }

                try
                {
                    text.Font = psName;
                }
                catch
                {
                    // This is the same retry as in the generated script: Contents is reassigned to
                    // itself before Font is set again, and an exception from this retry reaches
                    // the outer catch, which then tries the script route.
                    string contents = text.Contents;
                    text.Contents = contents;
                    text.Font = psName;
                }



                return "Ps-" + CompleteInteractionType.Success;

            }
            catch (Exception ex)
            {
                // Any other COM failure falls back to the script route, and if that throws too,
                // both exception texts are reported together.
                try
                {
                    return FontInteractionWithPsScript(psName, handle);
                }
                catch (Exception ex2)
                {
                    return "Ps-换字失败 " + ex.ToString() + "  Ps-脚本执行错误 "+ ex2.ToString();
                }
            }

        }




    }
}
