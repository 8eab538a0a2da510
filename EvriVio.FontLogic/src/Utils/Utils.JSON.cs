/*
 * Converts between objects and UTF-8 JSON text with DataContractJsonSerializer, creating a new
 * serializer on each call for the static type T. For types that serializer supports, stringify and
 * parse round-trip a value.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Utils
{
    public static class JSON
    {
        public static T parse<T>(String jsonString)
        {
            using (MemoryStream jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(T));
                // Malformed JSON makes ReadObject throw rather than return a value.
                T obj = (T)jsonSer.ReadObject(jsonStream);
                return obj;
            }
        }

        public static String stringify<T>(T jsonObject)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, jsonObject);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
