/*
 * Collects the font names used by an Office Open XML package (such as a PowerPoint file) into the
 * inherited FontInfo collection. The constructor opens the file and calls GetFontInfo, which
 * checks for the docProps/app.xml part and then scans every XML part for typeface attributes on
 * a:latin and a:ea elements. Add filters out empty names and duplicates. Theme font references are
 * removed once scanning ends. GetFontsFromApp reads font names from the document properties
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO.Packaging;
using System.IO;

namespace EvriVio.FontLogic.Distinguish
{
    public class PPTXParser : FileDistinguish
    {

        public PPTXParser(string filePath)
        {
            FileStream stream;
            // If opening with FileShare.Read fails for any reason, the open is retried with
            // FileShare.ReadWrite, which lets the file be read while another process holds it open
            // for writing.
            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            GetFontInfo(stream);
            stream.Close();
            stream.Dispose();
            // These are DrawingML theme font references for the major and minor Latin and East
            // Asian fonts, not real typefaces.
            FontInfo.Remove("+mn-lt");
            FontInfo.Remove("+mj-lt");
            FontInfo.Remove("+mn-ea");
            FontInfo.Remove("+mj-ea");
        }

        /// <summary>
        /// Skips null or empty names and keeps each name only once.
        /// </summary>
        private void Add(string font)
        {
            if (string.IsNullOrEmpty(font)) return;
            if (!FontInfo.Contains(font))
            {
                FontInfo.Add(font);
            }
        }

        private void GetFontsFromXmlNode(System.Xml.XmlDocument xDoc, string key)
        {
            // The match is on the qualified name, so it only works where the DrawingML namespace
            // uses the "a" prefix.
            XmlNodeList xmlNodeList = xDoc.DocumentElement.GetElementsByTagName(key);//返回指定节点名的节点集合
            foreach (System.Xml.XmlNode node in xmlNodeList)
            {
                System.Xml.XmlAttributeCollection att = node.Attributes;
                foreach (System.Xml.XmlAttribute attc in att)
                {
                    // Only the first typeface attribute of each element is taken.
                    if (attc.Name == "typeface")
                    {
                        Add(attc.Value);
                        break;
                    }
                }
            }
        }

        private void GetFontsFromPartCollection(Package package)
        {
            PackagePartCollection pkgPartCollSlide = package.GetParts();
            foreach (PackagePart pkgPartSlide in pkgPartCollSlide)
            {
                // The lowercase comparison also accepts extensions such as ".XML", and binary
                // parts like images are skipped.
                if (!pkgPartSlide.Uri.ToString().ToLower().EndsWith(".xml"))
                {
                    continue;
                }
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities
                // referenced by the part.
                xDoc.XmlResolver = null;
                xDoc.Load(pkgPartSlide.GetStream());
                GetFontsFromXmlNode(xDoc, "a:latin");
                GetFontsFromXmlNode(xDoc, "a:ea");
            }
        }

        private void GetFontInfo(FileStream stream)
        {
            Package package = Package.Open(stream);

            if (package == null)
            {
                throw new Exception("文件信息有错误");
            }

            // Requiring app.xml rejects packages that lack standard document properties before
            // every part is scanned.
            PackagePart packagePart = package.GetPart(new Uri("/docProps/app.xml", System.UriKind.Relative));

            if (packagePart == null)
            {
                throw new Exception("文件信息有错误");
            }

            GetFontsFromPartCollection(package);

        }

        private void GetFontsFromApp(Package package)
        {
            PackagePart packagePart = package.GetPart(new Uri("/docProps/app.xml", System.UriKind.Relative));
            if (packagePart == null)
            {
                throw new Exception("文件信息有错误");
            }

            //从app.xml中获取已用字体
            System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(packagePart.GetStream());

            List<string> count = new List<string>();
            List<string> titleOfParts = new List<string>();

            foreach (System.Xml.Linq.XElement e in xdoc.Elements().First().Elements())
            {

                Console.WriteLine(e.Name.LocalName.ToString());

                if (e.Name.LocalName == "HeadingPairs")
                {
                    // HeadingPairs holds a vector of alternating entries, a heading name followed
                    // by its count, and each entry's first child carries the value.
                    foreach (System.Xml.Linq.XElement ex in e.Elements().First().Elements())
                    {
                        count.Add(ex.Elements().First().Value);
                    }
                }
                if (e.Name.LocalName == "TitlesOfParts")
                {
                    foreach (System.Xml.Linq.XElement ex in e.Elements().First().Elements())
                    {
                        titleOfParts.Add(ex.Value);
                    }
                }
            }

            // alluse sums the counts of headings before the font heading, giving the offset into
            // TitlesOfParts. For example, with pairs [Theme, 1, Fonts Used, 2], alluse is 1 and
            // fontuse is 2, so titles 1 and 2 are added as fonts.
            int alluse = 0;
            int fontuse = 0;
            for (int i = 0; i < count.Count; i += 2)
            {
                if (count[i] == "Fonts Used" || count[i] == "已用的字体")
                {
                    fontuse = Convert.ToInt32(count[i+1]);
                    break;
                }
                alluse += Convert.ToInt32(count[i + 1]);
            }

            // If no font heading is found, fontuse stays 0 and nothing is added.
            for (int i = alluse; i < alluse + fontuse; i++)
            {
                Add(titleOfParts[i]);
            }


        }
    }
}
