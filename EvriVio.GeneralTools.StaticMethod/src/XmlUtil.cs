/*
 * Converts objects to and from XML with XmlSerializer for a type the caller supplies. The string
 * Deserialize turns any failure into null, while the stream overload lets exceptions propagate.
 * Serializer writes UTF-8 into a memory stream with an empty namespace map and reads the result
 * back as a string.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace EvriVio.GeneralTools.StaticMethod
{
    public class XmlUtil
    {
        //用xml文件反序列化到对应的对象中  
        /// <summary>
        /// 将xml反序列化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static object Deserialize(Type type, string xml)
        {
            try
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer xmldes = new XmlSerializer(type);
                    // Malformed XML or a root that does not match type throws, and the catch
                    // returns null, the same result as an empty deserialized value.
                    return xmldes.Deserialize(sr);
                }
            }
            catch (Exception)
            {               
                return null;
            }
        }
        //从文件目录的xml文件反序列化到对应的对象中  
        public static object Deserialize(Type type, Stream stream)
        {
                XmlSerializer xmldes = new XmlSerializer(type);
                // Exceptions reach the caller, and the stream is neither rewound nor closed here.
                return xmldes.Deserialize(stream);
        }

        /// <summary>
        /// 对象序列化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string Serializer(Type type, object obj)
        {
            MemoryStream memoryStream = new MemoryStream();
            StreamWriter quoteWriter = new StreamWriter(memoryStream, Encoding.GetEncoding("UTF-8"));//此处声明outPut是为生成的Xml文档提供字符编码为UTF8     
            
            XmlSerializer serializer = new XmlSerializer(type);
            try
            {
                XmlSerializerNamespaces xNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the default xsi and xsd
                // declarations from being written on the root element.
                xNamespaces.Add("", "");
                serializer.Serialize(quoteWriter, obj, xNamespaces);//将对象序列化输出到Xml格式文件中,xNamespaces去除xml标记中默认的命名空间 
            }
            catch (InvalidOperationException)
            {
                throw;
            }

            // Rewound so reading starts at the beginning; StreamReader recognises the UTF-8
            // byte-order mark the writer emitted and leaves it out of the returned string.
            memoryStream.Position = 0;

            StreamReader quoteReader = new StreamReader(memoryStream);
            string xmlStr = quoteReader.ReadToEnd();
            quoteReader.Dispose();
            memoryStream.Dispose();
            return xmlStr;
        }
    }
}
