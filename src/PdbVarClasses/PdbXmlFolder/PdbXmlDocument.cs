using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PelneRix.PdbVarClasses.PdbXmlFolder
{
    /// <summary>
    /// Root of a PdbXml file: the document attributes, the asset the sessions belong to, and the
    /// test sessions (results), oldest first.
    /// </summary>
    [XmlRoot("PdbXml")]
    public class PdbXmlDocument
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlElement("Asset")]
        public PdbXmlAsset Asset { get; set; }

        [XmlArray("Results")]
        [XmlArrayItem("Result")]
        public List<ResultHeader> ResultHeaders { get; set; } = new List<ResultHeader>();
    }

    /// <summary>
    /// The asset (form) whose tag values the sessions hold.
    /// </summary>
    public class PdbXmlAsset
    {
        [XmlAttribute("Guid")]
        public string AssetGuid { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Location")]
        public string Location { get; set; }
    }

    /// <summary>
    /// One test session: its GUID, when it was created, and its tag values.
    /// </summary>
    public class ResultHeader
    {
        [XmlAttribute("Guid")]
        public string ResultGuid { get; set; }

        [XmlAttribute("Type")]
        public int ResultType { get; set; }

        public DateTime? TestDate { get; set; }

        [XmlArray("TagVars")]
        [XmlArrayItem("TagVar")]
        public List<TagVar> TagVars { get; set; } = new List<TagVar>();
    }

    /// <summary>
    /// A tag value of a session; nameplate values are the ones a new session carries over.
    /// </summary>
    public class TagVar
    {
        [XmlAttribute("Name")]
        public string TagName { get; set; }

        [XmlAttribute("Value")]
        public string TagValue { get; set; }

        [XmlAttribute("Nameplate")]
        public bool IsNameplate { get; set; }
    }
}
