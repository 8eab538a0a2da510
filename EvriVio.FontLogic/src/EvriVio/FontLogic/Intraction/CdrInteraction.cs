/*
 * Sets a font on the selected CorelDRAW text through COM. FontInteractionWithCdr reads a version
 * number from className and picks a versioned ProgID. If that ProgID is not registered, it falls
 * back first to the raw version text and then to the unversioned ID. It creates the application
 * object and finds a text shape from the active shape, the active selection or the selection
 * range. The font goes on the selected text, or on the whole story when nothing is selected, after
 * waiting up to five seconds for the font to show in FontList. The COM object is released on
 * success and on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriVio.FontLogic.Intraction
{
    public class CdrInteraction
    {
        private static bool FontContains(Corel.Interop.VGCore.IVGFontList fontList, string fontname)
        {
            // Copies the font names into a list, then accepts an exact match or the name with an
            // "@" prefix, so "SimSun" also matches "@SimSun".
            List<string> ls = new List<string>();
            foreach (string str in fontList)
            {
                ls.Add(str);
            }
            return ls.Contains(fontname) || ls.Contains("@" + fontname);
        }
        private static string GetCdrVersion(string className)
        {
            try
            {
                // Takes the first run of digits, e.g. "CorelDRAW24-x" gives "24"; no digits or any
                // exception gives "".
                string pattern = @"[0-9]+";
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                System.Text.RegularExpressions.MatchCollection m = r.Matches(className);
                if (m.Count == 0) return "";
                return m[0].Groups[0].Value;
            }
            catch {
                return "";
            }
        }

        public static string FontInteractionWithCdr(string fontname, string className)
        {
            object objectHwnd = null;
            string cdrProgID = "CorelDRAW.Application";
            double version = 0;
            try {
                string versionStr = "";
                // Only the part before the first '-' is parsed; the regex removes every character
                // that is neither a digit nor '.', so "CorelDRAW 22.0-abc" becomes "22.0".
                if (className.Contains("-"))
                {
                    versionStr = className.Split('-')[0];
                    versionStr = System.Text.RegularExpressions.Regex.Replace(versionStr, @"[^\d.\d]", "");
                }
                else
                    versionStr = System.Text.RegularExpressions.Regex.Replace(className, @"[^\d.\d]", "");

                // A failed parse leaves version at 0, which selects the unversioned ProgID.
                double.TryParse(versionStr, out version);
                if (version == 0)
                    cdrProgID = "CorelDRAW.Application";
                else
                    cdrProgID = "CorelDRAW.Application." + Convert.ToInt32(version);
            }
            catch (Exception ex)
            {
                return "Cdr-获取版本错误 版本号:" + className + " 详细：" + ex.ToString();
            }
            try
            {
                Corel.Interop.VGCore.IVGApplication m_objCorelDrawApp = null;
                Corel.Interop.VGCore.IVGShape shape = null;
                // GetTypeFromProgID returns null when the ProgID is not registered, which drives
                // the two fallbacks below.
                Type objType = Type.GetTypeFromProgID(cdrProgID);
                if (objType == null)
                { 
                    //Cdr-没找到对应的协议程序，可能因为注册了高版本，但是却使用低版本的软件。
                    cdrProgID = "CorelDRAW.Application." + version;
                    objType = Type.GetTypeFromProgID(cdrProgID);
                }
                if (objType== null)
                { 
                    //Cdr-没找到对应的协议程序，可能因为注册了高版本，但是却使用低版本的软件机器中安装高版本的。
                    cdrProgID = "CorelDRAW.Application";
                    objType = Type.GetTypeFromProgID(cdrProgID);                    
                }
                if (objType== null)
                { 
                    return "Cdr-没找到对应的pia_type";
                }
                m_objCorelDrawApp = Activator.CreateInstance(objType) as Corel.Interop.VGCore.IVGApplication;
                if (m_objCorelDrawApp == null)
                    return "Cdr-没有IVGApplication";
                // Kept so the catch block can release the COM object if a later step throws.
                objectHwnd = m_objCorelDrawApp;
                m_objCorelDrawApp.Visible = true;
                // Shape lookup order is ActiveShape, then ActiveSelection, then the first selected
                // member of ActiveSelectionRange.
                if (m_objCorelDrawApp.ActiveShape != null)
                {
                    shape = m_objCorelDrawApp.ActiveShape;
                }
                else
                {
                    if (m_objCorelDrawApp.ActiveSelection != null)
                        shape = m_objCorelDrawApp.ActiveSelection;
                    else if (m_objCorelDrawApp.ActiveSelectionRange.Count > 0)
                    {
                        // If the range has members but none is selected, shape stays null and the
                        // next property access throws into the catch.
                        foreach (Corel.Interop.VGCore.IVGShape e in m_objCorelDrawApp.ActiveSelectionRange)
                        {
                            if (e.Selected)
                            {
                                shape = e;
                                break;
                            }
                        }
                    }
                    else
                    {
                        return "Cdr-没有活跃的Shape";
                    }

                }
                // For a non-text shape such as a group, its selected text child is used; otherwise
                // an error names the shape type.
                if (shape.Type != Corel.Interop.VGCore.cdrShapeType.cdrTextShape)
                {
                    if (shape.Shapes.Count > 0)
                    {
                        foreach (Corel.Interop.VGCore.IVGShape item in shape.Shapes)
                        {
                            if (item.Selected && item.Type == Corel.Interop.VGCore.cdrShapeType.cdrTextShape)
                            {
                                shape = item;
                                break;
                            }
                        }
                    }
                    if (shape.Type != Corel.Interop.VGCore.cdrShapeType.cdrTextShape)
                        return "Cdr-没有TextShape，当前ShapeType：" + shape.Type;
                }

                if (shape.Text == null)
                    return "Cdr-Shape中没有文本区";
                Corel.Interop.VGCore.IVGText text = shape.Text;
                Corel.Interop.VGCore.IVGTextRange end;
                // A non-empty text selection changes only that selection; otherwise the whole
                // story changes.
                if (text.Selection != null && !string.IsNullOrEmpty(text.Selection.Text))
                    end = text.Selection;
                else
                    end = text.Story;
                if (m_objCorelDrawApp.FontList != null)
                {
                    // Polls the font list up to five times, one second apart, then assigns the
                    // font whether or not it appeared.
                    int tryTime = 5;
                    while (tryTime > 0)
                    {
                        if (!FontContains(m_objCorelDrawApp.FontList, fontname))
                        {
                            System.Threading.Thread.Sleep(1000);
                            tryTime--;
                        }
                        else
                        {
                            tryTime = 0;
                        }
                    }
                }
                end.Font = fontname;
                // Released only after the font assignment; the catch path releases it through
                // objectHwnd.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_objCorelDrawApp);
                return "Cdr-Success";
            }
            catch (Exception ex) {
                try
                {
                    if (objectHwnd != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(objectHwnd);
                }
                catch
                {
                }
                // The message carries className and the last ProgID tried, so the failing version
                // mapping can be seen.
                return "Cdr-换字错误 版本号:" + className + "， progID："+cdrProgID+ "， 详细：" + ex.ToString();                
            }
        }
    }
}
