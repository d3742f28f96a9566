/*
 * Holds the tag records and moves their values to and from files, choosing CSV or PdbXml by the
 * file extension. Every loader finds its record through FindTag. FindTag compares, ignoring case,
 * against the alternate name when TagMapRecord.bUseAltTags is set, and against the default name
 * otherwise. PdbXml values belong to one result session, identified by ActiveTestGUID.
 * ReadFromPdbXml lets the user open, start or delete a session through Picker dialogs, and
 * SaveToPdbXml writes back to whichever session is active. LoadTagMap and LoadFromPdbVar fill only
 * the alternate names, matching records by default name.
 */
using PelneRix.PdbVarClasses.PdbXmlFolder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
namespace PelneRix
{
    public class TagMapCollection : ObservableCollection<TagMapRecord>
    {
        #region Data
        /// <summary>
        /// Passed as the asset attribute each time a PdbXml file is saved.
        /// </summary>
        public string FormGUID         = "";
        /// <summary>
        /// Result session that PdbXml values are read from and written to. It is filled on first
        /// save when empty, by opening a session, or with a fresh GUID when a new session is
        /// started.
        /// </summary>
        public string ActiveTestGUID;
        #endregion


        #region File Save exports

        /// <summary>
        /// Writes one "name,value" line per record and overwrites any existing file. Records named
        /// "unset" or "xx", in any case, are left out. A value that contains a comma makes a line
        /// that ReadFromCsv skips, because it takes only two-field lines.
        /// </summary>
        public void SaveToCsv(string FileName)
        {
            var Strb = "";
            foreach (var TagRec in this)
            {
                if (TagRec.Name.ToLower() != "unset" && TagRec.Name.ToLower() != "xx")
                {
                    Strb += TagRec.Name + "," + TagRec.m_sValue + "\n";
                }
            }

            File.WriteAllText(FileName, Strb);
        }

        /// <summary>
        /// A missing file gets a new document with ActiveTestGUID as session 0. An existing file is
        /// read, and a result is added for ActiveTestGUID unless a header already carries it. Then
        /// every named record is written under that session.
        /// </summary>
        public void SaveToPdbXml( string FileName)
        {
            PdbXmlGenerator MmData=null;

            if (string.IsNullOrEmpty(ActiveTestGUID))
            {
                // A session GUID is needed before any tag variable can be added, so one is made on
                // the first save.
                ActiveTestGUID = PdbXmlGenerator.GetRandomPdbXmlGUID();
            }
            if ( !File.Exists( FileName ))
            {
                MmData = new PdbXmlGenerator();
                MmData.SetPdbXmlDocAttributes();
                MmData.SetTestGUID( 0, ActiveTestGUID );
            }
            else
            {
                try
                {
                    // If reading throws, MmData stays null, so the message below is shown and
                    // nothing is written.
                    MmData = PdbXmlGenerator.ReadPdbXml(FileName);

                    var Found = false;
                    // Found only prevents adding a second result with the same GUID.
                    foreach (var header in MmData.DocumentpdbXml.ResultHeaders)
                    {
                        if (header.ResultGuid.Equals(ActiveTestGUID))
                        {
                            Found = true;
                        }
                    }
                    if (!Found)
                    {
                        MmData.AddResult(ActiveTestGUID, 0);
                    }
                }
                catch (Exception)
                {
                    new MessageWindow(Properties.Resources.XamlReadFailed, "30");
                }
            }
             
            if(MmData != null)
            {
                MmData.SetAssetAttributesForDoc(FormGUID, "", "");
                foreach (var TagRec in this)
                {
                    if (TagRec.Name.ToLower() != "unset" && TagRec.Name.ToLower() != "xx")
                    {
                        // Nameplate records and data records go to separate variable lists, both
                        // under the active session.
                        if ( TagRec.bNamplateData )
                        {
                            MmData.AddNameplateTagVar(TagRec.Name, TagRec.m_sValue, ActiveTestGUID );
                        }
                        else
                        {
                            MmData.AddDataTagVar(TagRec.Name, TagRec.m_sValue, ActiveTestGUID);
                        }
                    }
                }
                MmData.WritePdbXml( FileName );
            }
        }

        /// <summary>
        /// Where(...).First() throws when nothing matches, and the empty catch turns that into a
        /// null return. With several matches, the first in collection order wins. For example, with
        /// alternate tags on, FindTag("v1") matches a record whose m_AlternateName is "V1", while
        /// FindTag("v1", true) compares m_DefaultName instead.
        /// </summary>
        public TagMapRecord FindTag(string tagName, bool ForceBase = false)
        {
            TagMapRecord Ret = null;
            try
            {
                if (TagMapRecord.bUseAltTags && !ForceBase)
                {
                    Ret = this.Where(x => string.Equals(x.m_AlternateName, tagName, StringComparison.CurrentCultureIgnoreCase)).First();
                }
                else
                {
                    Ret = this.Where(x => string.Equals(x.m_DefaultName, tagName, StringComparison.CurrentCultureIgnoreCase)).First();
                }
            }
            catch
            {
            }
            return Ret;
        }
        #endregion

        #region File Read  imports
        /// <summary>
        /// Only lines with exactly two comma-separated fields are used: "Va,120" sets Va, and
        /// "a,b,c" is skipped. Records not named in the file keep their values. Any exception ends
        /// reading quietly, and the wait cursor is still reset afterwards.
        /// </summary>
        public void ReadFromCsv(string FileName)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var lines = File.ReadAllLines(FileName);

                foreach (var line in lines)
                {
                    var data = line.Split(',');
                    if (data.Length == 2)
                    {
                        HandleTagLineData( data);
                    }
                }
            }
            catch
            {
               
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The extension is compared in lower case, so ".CSV" counts as well. Every other extension
        /// is handled as PdbXml.
        /// </summary>
        protected bool IsCsvFile( string FileName )
        {
            return ( Path.GetExtension(FileName).ToLower() == ".csv");
        }

        public void ReadFromFile( string FileName )
        {
            if ( IsCsvFile( FileName))
            {
                ReadFromCsv( FileName );
            }
            else
            {
                ReadFromPdbXml( FileName );
            }
        }

        public void SaveToFile(string FileName)
        {
            if (IsCsvFile(FileName))
            {
                SaveToCsv(FileName);
            }
            else
            {
                SaveToPdbXml(FileName);
            }
        }

        /// <summary>
        /// Lists the sessions by their test dates and lets the user open one, start a new one
        /// seeded with nameplate values, or delete one. Errors, including a failed read, are only
        /// written to the console.
        /// </summary>
        public void ReadFromPdbXml(string FileName)
        {
            try
            {
                var MmData = PdbXmlGenerator.ReadPdbXml(FileName);
                var sessionIndex = 0;
                var dateStrs     = new List<string>();
                foreach (var header in MmData.DocumentpdbXml.ResultHeaders)
                {
                    if (header != null)
                    {
                        var testDate = header.TestDate.Value;
                        dateStrs.Add(testDate.ToString("G"));
                    }
                }
                if (dateStrs.Count > 0)
                {
                    // Defaults to the last session, which is the one a new session copies
                    // nameplate values from. With three sessions, the picker shows three "Open"
                    // entries, then New and Delete, and sessionIndex is 2.
                    sessionIndex = (dateStrs.Count-1);
                    // Copied before the prefix is added, so the delete picker shows the bare
                    // dates.
                    var delStr = new List<string> (dateStrs );
                    for (int i = 0; i < dateStrs.Count; i++)
                    {
                        dateStrs[i] = Properties.Resources.OpenPrefix + " " + dateStrs[i];
                    }

                    dateStrs.Add(Properties.Resources.NewTestSession);
                    dateStrs.Add(Properties.Resources.DeleteTestDate);
                    var P = new Picker(dateStrs,  400);
                    P.HelpText = Properties.Resources.TestPickerHelp;
                    if (P.ShowDialog() == true)
                    {
                        // The choice is recognised by comparing its text with the resource
                        // strings.
                        if (P.RetValStr.Equals(Properties.Resources.NewTestSession))
                        {
                            // All values are cleared, and only nameplate values from the last
                            // session are restored. A fresh GUID then makes the next save add a
                            // new result instead of overwriting an old one.
                            ClearData();
                            foreach (var var in MmData.DocumentpdbXml.ResultHeaders[sessionIndex].TagVars)
                            {
                                try
                                {
                                    var Rec = FindTag(var.TagName);
                                    if (Rec != null)
                                    {
                                        if (Rec.bNamplateData == true)
                                        {

                                            Rec.m_sValue = var.TagValue.ToString();
                                        }
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    Console.Write(string.Format("Issue with FindTag {0}", Ex));
                                }
                            }
                            ActiveTestGUID = PdbXmlGenerator.GetRandomPdbXmlGUID();
                        }
                        else if (P.RetValStr.Equals(Properties.Resources.DeleteTestDate))
                        {
                            var Q = new Picker(delStr, 200);
                            if (Q.ShowDialog() == true )
                            {
                                // The chosen position is used directly as the index into
                                // ResultHeaders. The file is rewritten at once, and tag values are
                                // left unchanged.
                                sessionIndex = Q.RetVal;
                                if ( new OkCancelWindow( Properties.Resources.DeleteTestDatePromp,"30").IsOk )
                                {
                                    MmData.DocumentpdbXml.ResultHeaders.RemoveAt( sessionIndex );
                                    MmData.WritePdbXml( FileName );
                                }

                            }
                        }
                        else
                        {
                            // The "Open" entries come first and follow header order, so the picker
                            // index selects the header. Setting ActiveTestGUID makes a later save
                            // write back into this session. Tags not found keep their current
                            // values.
                            sessionIndex = P.RetVal;
                            ActiveTestGUID = MmData.DocumentpdbXml.ResultHeaders[sessionIndex].ResultGuid;
                            foreach (var var in MmData.DocumentpdbXml.ResultHeaders[sessionIndex].TagVars)
                            {
                                var Rec = FindTag(var.TagName);
                                if (Rec != null )
                                {
                                    Rec.m_sValue = var.TagValue.ToString();
                                }
                            }
                        }
                    }

                }
                    
            }
            catch ( Exception Ex)
            {
                Console.Write(string.Format("Issue reading PdbXml {0}", Ex));
            }
        }

        public void ClearData()
        {
            foreach (var TagRec in this )
            {
                // Values become empty strings, not null.
                TagRec.m_sValue = "";
            }
        }

        public void SetAllDirty()
        {
            foreach (var TagRec in this )
            {
                TagRec.m_bDirty = true;
            }
        }

        public void SetAllClean()
        {
            foreach (var TagRec in this )
            {
                TagRec.m_bDirty = false;
            }
        }

        /// <summary>
        /// Expects "default,alternate" pairs separated by ';'. For example, "Va,V1;Vb,V2" gives Va
        /// the alternate name V1. All alternate names are cleared first, so records not listed end
        /// up with "". Entries without exactly two fields, such as the empty entry after a trailing
        /// ';', are skipped.
        /// </summary>
        public void LoadFromPdbVar(string VarListStr)
        {
            try
            {
                ClearAlternateMap();
                var data = VarListStr.Split(new char[] {';'});
                foreach (var entry in data)
                {
                    var TagData = entry.Split( new char[] {','});
                    if ( TagData.Length == 2 )
                    {
                        var Tag = FindTag(TagData[0], true);
                        if (Tag != null)
                        {
                            Tag.m_AlternateName = TagData[1];
                        }
                    }
                }
            }
            catch
            {

            }

        }

        public void ClearAlternateMap()
        {
            foreach (var tagMapRecord in this)
            {
                tagMapRecord.m_AlternateName = "";
            }
        }
        /// <summary>
        /// Does nothing when the file is absent, and any exception is ignored.
        /// </summary>
        public void LoadDefault(string FileName )
        {
            if (File.Exists(FileName ))
            {
                try
                {
                    LoadTagMap(FileName);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Alternate names are cleared first, and the base names are then looked up by default
        /// name, whether or not alternate tags are enabled.
        /// </summary>
        public void LoadTagMap( string FileName )
        {
            if( File.Exists(FileName ))
            {
                try
                {
                    ClearAlternateMap();
                    // Each line is a "default,alternate" pair, like the entries LoadFromPdbVar
                    // takes.
                    var lines = File.ReadAllLines(FileName);

                    foreach (var line in lines)
                    {
                        var data = line.Split(',');

                        if (data.Length == 2)
                        {
                            var Tag = FindTag(data[0], true);
                            if (Tag != null)
                            {
                                Tag.m_AlternateName = data[1];
                            }
                        }
                    }
                }
                catch
                {
                    // Alternate names cleared before the failure stay cleared.
                    new MessageWindow(Properties.Resources.FileReadFailed, "30");
                }
            }
        }

        /// <summary>
        /// The name goes through FindTag, so when alternate tags are on, CSV names are matched as
        /// alternate names. The value is stored exactly as it was read.
        /// </summary>
        void HandleTagLineData( string[] data )
        {
            var Name = data[0];
            var Val  = data[1];
            var Tag  = FindTag( Name );
            if ( Tag != null )
            {
                Tag.m_sValue = Val;
            }
        }
        #endregion
    }

    
}
