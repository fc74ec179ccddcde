/*
 * Maps a CANLIB XML document onto plain classes for XmlSerializer and loads FLAG entries from a
 * fixed file into a static list. CANLIB holds flags, makes and connection points, and each
 * CONPOINT holds its FUNCTION entries. Callers run CanLibXml.LoadXml before reading Flags, which
 * stays null until then.
 */
using System;
using OBNOVO;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OBNOVO
{
    #region CanLIBXML
    [System.Xml.Serialization.XmlRoot(ElementName = "FLAG")]
    public class FLAG
    {

        /// <summary>
        /// Every attribute, including numeric-looking ones such as ID and Offset, is kept as text;
        /// nothing here parses or checks it.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Unit")]
        public string Unit { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Offset")]
        public string Offset { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "FUNCTION")]
    public class FUNCTION
    {

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Stamp")]
        public string Stamp { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Notes")]
        public string Notes { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Pulse")]
        public string Pulse { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "CONPOINT")]
    public class CONPOINT
    {

        [System.Xml.Serialization.XmlElement(ElementName = "FUNCTION")]
        public List<FUNCTION> FUNCTION { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Make")]
        public string Make { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "MHEID")]
        public string MHEID { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Details")]
        public string Details { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Binary")]
        public string Binary { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "CANLIB")]
    public class CANLIB
    {

        [System.Xml.Serialization.XmlElement(ElementName = "FLAG")]
        public List<FLAG>FLAG { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "MAKE")]
        public List<MAKE> MAKE { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "CONPOINT")]
        public List<CONPOINT> CONPOINT { get; set; }

        /// <summary>
        /// Signature is matched only in the XML-Signature namespace, not the document's default
        /// one.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public Signature Signature { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "TimeStamp")]
        public string TimeStamp { get; set; }
    }
    #endregion
    public static class CanLibXml
    {
        public static List<FLAG> Flags { get; set; }


        public static void LoadXml()
        {
            // Flags is assigned only after LoadFlags returns, so a missing or malformed file
            // throws here and leaves the previous list in place.
            Flags = LoadFlags();
        }

        public static List<FLAG> LoadFlags()
        {
            // The root override makes the serializer expect an outermost element named FLAG, with
            // each list entry read from a child FLAG element.
            XmlSerializer serializer = new XmlSerializer(typeof(List<FLAG>), new XmlRootAttribute("FLAG"));
            // The relative path resolves against the process's current directory, and the using
            // block closes the stream even when Deserialize throws.
            using (FileStream fileStream = File.OpenRead(@"Files\CANLib\canlib_profile_BRANELOR_32.xml"))
            {
                return (List<FLAG>)serializer.Deserialize(fileStream);
            }
        }

    }
}
