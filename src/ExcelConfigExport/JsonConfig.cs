/*
 * Converts between JSON text and objects with DataContractJsonSerializer, through UTF-8 bytes in a
 * memory stream; parseFile reads a whole file and hands its text to parse.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;

namespace ExcelConfigExport
{
    public static class JsonConfig
    {
        public static T parse<T>(String jsonString)
        {
            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(memStream);
            }
        }

        public static T parseFile<T>(String filePathName)
        {
            String jsonContent = File.ReadAllText(filePathName);
            return JsonConfig.parse<T>(jsonContent);
        }

        /// <summary>
        /// The serializer is built from the object's runtime type, so jsonObject must not be null;
        /// output follows that type's data contract.
        /// </summary>
        public static String stringify(object jsonObject)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(jsonObject.GetType());
                serializer.WriteObject(memStream, jsonObject);
                return System.Text.Encoding.UTF8.GetString(memStream.ToArray());
            }
        }
    }
}
