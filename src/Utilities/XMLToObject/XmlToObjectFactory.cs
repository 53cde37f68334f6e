/*
 * Turns an XML string into an object of a caller-chosen type with XmlSerializer, with DTDs
 * prohibited and no resolver. Blank input or a deserialization failure yields default(T), and
 * failures are logged.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using LandeTec.GarneLorMods;

namespace LandeTec.Utilities.XMLToObject
{
    public static class XMLToObjectFactory
    {
        public static T DeserializeXMLFileToObject<T>(string Xmlstr)
        {
            T obj = default(T);
            // The input must not be null, since Trim is called before the try block.
            if (string.IsNullOrEmpty(Xmlstr.Trim()))
            {
                return default(T);
            }
            try
            {
                using (TextReader stream = GenerateStreamFromString(Xmlstr))
                {

                    TextReader tr = new StringReader(Xmlstr);
                    var serializer = new XmlSerializer(typeof(T));

                    obj = (T)serializer.Deserialize(XmlReader.Create(tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                }
            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log(ex, "");
            }
            return obj;
        }


        /// <summary>
        /// Writes the string into a memory stream with a StreamWriter, rewinds it and returns a
        /// reader positioned at the start.
        /// </summary>
        private static TextReader GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return new StreamReader(stream);
        }
     

    }
}
