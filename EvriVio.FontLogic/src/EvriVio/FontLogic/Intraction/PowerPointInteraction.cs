/*
 * Sets the font of the text selected in a running PowerPoint instance through COM, falling back to
 * the KWPP.Application ProgID when no PowerPoint.Application is registered as active. The
 * requested name is assigned to Name, NameAscii and NameFarEast, and the NameFarEast value read
 * back decides between success and a "Ppt-换字不成功" message. Every outcome, exceptions included, is
 * returned as a string prefixed "Ppt-", with the class name and exception text embedded where
 * available.
 */
using System;
using System.Runtime.InteropServices;
using EvriVio.FontLogic.Utils;

namespace EvriVio.FontLogic.Intraction
{
    public class PowerPointInteraction
    {
        /// <summary>
        /// 通过COM接口交互换字
        /// </summary>
        /// <param name="fontname">ppt字体原名</param>
        /// <param name="classname">ppt窗口类名</param>
        /// <param name="windowText">ppt窗口标题(无用)</param>
        /// <returns></returns>
        public static string FontInteractionWithPowerPoint(string fontname, string classname, string windowText)
        {
            Object obj = null;
            try
            {
                Office.Interop.PowerPoint.Application pwr = null;
                try
                {
                    // GetActiveObject only attaches to an instance that is already running and
                    // registered; it never starts one. If both ProgIDs fail, both exceptions go
                    // into the returned message.
                    obj = Marshal.GetActiveObject("Powerpoint.Application");
                }
                catch (Exception ex)
                {
                    try
                    {
                        obj = Marshal.GetActiveObject("KWPP.Application");
                    }
                    catch (Exception ex2)
                    {
                        return "Ppt-GetActiveObject没找到 className:" + classname + " \r\n" + ex.ToString() + " \r\n" + ex2.ToString();//封装层用关键字匹配
                    }
                }

                try
                {
                    pwr = (Office.Interop.PowerPoint.Application)obj;
                }
                catch (Exception ex)
                {
                    return "Ppt-Application错误：className:" + classname + " \r\n" + ex.ToString();
                }

                if (pwr.ActiveWindow == null)
                    return "Ppt-ActiveWindow空";

                if (pwr.ActiveWindow.Selection == null)
                {
                    return "Ppt-Selection空";
                }
                //类型为“文本框”
                if (!(pwr.ActiveWindow.Selection.Type == Office.Interop.PowerPoint.PpSelectionType.ppSelectionText))
                {
                    return "Ppt-没有文本框";
                }

                if (pwr.ActiveWindow.Selection.TextRange == null)
                    return "Ppt-TextRange空";
                Office.Interop.PowerPoint.Font font = pwr.ActiveWindow.Selection.TextRange.Font;
                font.Name = fontname;
                font.NameAscii = fontname;
                font.NameFarEast = fontname;
                // The name is read back after the assignment, so the check below reflects what
                // PowerPoint actually applied; the comparison is ordinal and case-sensitive.
                string str = font.NameFarEast;
                Marshal.ReleaseComObject(pwr);

                //如果字体名称没有被成功换上，则可能是ppt版本比较低，无权改成该字体
                if (str != fontname)
                    return "Ppt-换字不成功" + str;

                return "Ppt-" + CompleteInteractionType.Success;

            }
            catch (Exception ex)
            {
                try
                {
                    // On the exception path, the raw COM object is released if one was obtained,
                    // and a failure during release is ignored so the error message is still
                    // returned.
                    if (obj != null)
                        Marshal.ReleaseComObject(obj);
                }
                catch { }

                return "Ppt-换字错误 ClassName=" + classname + ",WindowText=" + windowText + "，详细信息：" + ex.ToString();
            }

        }
    }
}
