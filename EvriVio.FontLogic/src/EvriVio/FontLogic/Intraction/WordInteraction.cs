/*
 * Sets the font of the current selection in a running Word instance through COM, falling back to
 * the Kwps.Application ProgID when Word.Application is not active. After assigning Font.Name, it
 * reads the name back and reports success only when it matches exactly; otherwise the "Word-换字不成功"
 * message carries the name Word actually applied. Every outcome, exceptions included, is returned
 * as a string prefixed "Word-".
 */
using System;
using System.Runtime.InteropServices;
using EvriVio.FontLogic.Utils;

namespace EvriVio.FontLogic.Intraction
{
    public class WordInteraction
    {
        /// <summary>
        /// 通过COM接口交互换字
        /// </summary>
        /// <param name="fontname">word字体原名</param>
        /// <param name="classname">word窗口类名</param>
        /// <param name="windowText">word窗口标题(无用)</param>
        /// <returns></returns>
        public static string FontInteractionWithWord(string fontname, string classname, string windowText)
        {
            Object obj = null;
            try
            {
                Office.Interop.Word.Application word = null;
                try
                {
                    // GetActiveObject only attaches to an instance that is already running and
                    // registered; if both ProgIDs fail, both exceptions are reported together.
                    obj = Marshal.GetActiveObject("Word.Application");
                }
                catch (Exception ex)
                {
                    try
                    {
                        obj = Marshal.GetActiveObject("Kwps.Application");//金山
                    }
                    catch (Exception ex2)
                    {
                        return "Word-GetActiveObject没找到 className:" + classname + " \r\n" + ex.ToString() + " \r\n" + ex2.ToString();
                    }
                }

                try
                {
                    word = (Office.Interop.Word.Application)obj;
                }
                catch (Exception ex)
                {
                    return "Word-Application错误className:" + classname + " \r\n" + ex.ToString();
                }

                if (word.Selection == null)
                    return "Word-Selection空";
                if (word.Selection.Font == null)
                {
                    return "Word-SelectionFont空";
                }

                word.Selection.Font.Name = fontname;
                // The comparison below is ordinal and case-sensitive, so "Arial" read back as
                // "arial" would count as a failure.
                string str = word.Selection.Font.Name;

                // The object is released before the comparison; by then the applied name has
                // already been read into a .NET string.
                Marshal.ReleaseComObject(word);

                //如果字体名称没有被成功换上，则可能是word版本比较低，无权改成该字体
                if (str != fontname)
                    return "Word-换字不成功" + str;


                return "Word-" + CompleteInteractionType.Success;

            }
            catch (Exception ex)
            {
                // On the exception path, the raw COM object is released if one was obtained, and a
                // failure during release is ignored so the error message is still returned.
                try
                {
                    if (obj != null)
                        Marshal.ReleaseComObject(obj);
                }
                catch { }

                return "Word-换字错误 ClassName=" + classname + ",WindowText=" + windowText + "，详细信息：" + ex.ToString();
            }


        }
    }
}
