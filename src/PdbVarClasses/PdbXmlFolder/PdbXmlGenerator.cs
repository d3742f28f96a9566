/*
 * Keeps one PdbXmlDocument in memory, builds it up from calls, and saves it to or loads it from an
 * indented XML file with XmlSerializer. Sessions live in ResultHeaders and are made by AddResult
 * or SetTestGUID. The tag setters then find their session by GUID, so a session must exist before
 * any tag is added to it. ReadPdbXml returns a new generator whose document replaces the empty
 * default.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace PelneRix.PdbVarClasses.PdbXmlFolder
{
    /// <summary>
    /// Builds, writes and reads PdbXml files: plain XML holding the test sessions of one asset.
    /// </summary>
    public class PdbXmlGenerator
    {
        public PdbXmlDocument DocumentpdbXml { get; private set; } = new PdbXmlDocument();

        public void SetPdbXmlDocAttributes()
        {
            DocumentpdbXml.Version = "1.0";
        }

        /// <summary>
        /// Gives the session in slot index this GUID, creating the sessions up to that slot, each
        /// dated now.
        /// </summary>
        public void SetTestGUID(int index, string guid)
        {
            // Pads the list up to index: with 1 session and index 3, slots 1 to 3 are added with a
            // null GUID and type 0, and slot 0 is kept as it was.
            while (DocumentpdbXml.ResultHeaders.Count <= index)
            {
                DocumentpdbXml.ResultHeaders.Add(NewResult(null, 0));
            }
            DocumentpdbXml.ResultHeaders[index].ResultGuid = guid;
        }

        /// <summary>
        /// Appends a session dated now, so the sessions stay in order, newest last.
        /// </summary>
        public void AddResult(string guid, int resultType)
        {
            DocumentpdbXml.ResultHeaders.Add(NewResult(guid, resultType));
        }

        public void SetAssetAttributesForDoc(string assetGuid, string name, string location)
        {
            DocumentpdbXml.Asset = new PdbXmlAsset { AssetGuid = assetGuid, Name = name, Location = location };
        }

        public void AddNameplateTagVar(string name, string value, string guid)
        {
            SetTagVar(name, value, guid, true);
        }

        public void AddDataTagVar(string name, string value, string guid)
        {
            SetTagVar(name, value, guid, false);
        }

        public void WritePdbXml(string file)
        {
            var Settings = new XmlWriterSettings { Indent = true };
            using (var Writer = XmlWriter.Create(file, Settings))
            {
                // XmlWriter.Create replaces any existing file, and the using block flushes and
                // closes it.
                new XmlSerializer(typeof(PdbXmlDocument)).Serialize(Writer, DocumentpdbXml);
            }
        }

        public static PdbXmlGenerator ReadPdbXml(string file)
        {
            var Generator = new PdbXmlGenerator();
            using (var Reader = File.OpenRead(file))
            {
                Generator.DocumentpdbXml = (PdbXmlDocument)new XmlSerializer(typeof(PdbXmlDocument)).Deserialize(Reader);
            }
            return Generator;
        }

        public static string GetRandomPdbXmlGUID()
        {
            return Guid.NewGuid().ToString();
        }

        private static ResultHeader NewResult(string guid, int resultType)
        {
            // DateTime.Now is local time, taken when each session is created.
            return new ResultHeader { ResultGuid = guid, ResultType = resultType, TestDate = DateTime.Now };
        }

        private void SetTagVar(string name, string value, string guid, bool isNameplate)
        {
            // First throws when no session has this GUID; with duplicate GUIDs the earliest
            // session wins.
            var Header = DocumentpdbXml.ResultHeaders.First(x => x.ResultGuid == guid);
            // Tag names match case-sensitively; an existing tag keeps its place and only gets the
            // new value and kind.
            var Var = Header.TagVars.FirstOrDefault(x => x.TagName == name);
            if (Var == null)
            {
                Var = new TagVar { TagName = name };
                Header.TagVars.Add(Var);
            }
            Var.TagValue = value;
            // A tag set as nameplate becomes a data tag if it is added again through
            // AddDataTagVar, and the reverse.
            Var.IsNameplate = isNameplate;
        }
    }
}
