/*
 * XmlSerializer mappings for a poAllCodes reply. Codes is read from a Codes wrapper element whose
 * items map to CodeNode.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LandeTec.Utilities.XMLToObject.objectClass
{
    /// <summary>
    /// Maps a poAllCodes reply.
    /// </summary>
    [XmlRootAttribute("poAllCodes")]
    public class XMLGetCodes
    {
        public List<CodeNode> Codes { get; set; }
    }

    public class CodeNode
    {
        /// <summary>
        /// Every field stays a string, including the flags, so callers parse visible and
        /// includeInDSR themselves.
        /// </summary>
        [XmlElementAttribute("vOID")]
        public string Void { get; set; }

        [XmlElementAttribute("code")]
        public string Code { get; set; }

        [XmlElementAttribute("description")]
        public string Description { get; set; }

        [XmlElementAttribute("myWelnomexCode")]
        public string WelnomexCode { get; set; }

        [XmlElementAttribute("visible")]
        public string isVisible { get; set; }

        [XmlElementAttribute("colour")]
        public string Color { get; set; }

        [XmlElementAttribute("includeInDSR")]
        public string IncludeInDSR { get; set; }

        [XmlElementAttribute("picture")]
        public string Picture { get; set; }
    }

}
