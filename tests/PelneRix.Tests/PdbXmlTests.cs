/*
 * Checks the PdbXml result file round trip and the tag map behind it. Sessions built from
 * TagMapCollection records are written with PdbXmlGenerator, read back, and compared by header
 * GUID, tag names, values, date and nameplate flag. Further tests cover refusing a non-PdbXml
 * file, CSV export, reading an int value as a double, and lookup by default or alternate names.
 * Each test gets its own temporary file, removed on Dispose.
 */
using PelneRix;
using PelneRix.PdbVarClasses.PdbXmlFolder;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PelneRix.Tests
{
    public class PdbXmlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test writes a different file.
        /// </summary>
        private readonly string m_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".PdbXml");

        public void Dispose()
        {
            File.Delete(m_File);
        }

        /// <summary>
        /// The generator calls TagMapCollection.SaveToPdbXml makes (that method itself shows a
        /// MessageWindow on a read failure, so it cannot run here).
        /// </summary>
        private static void SaveSession(TagMapCollection map, string file)
        {
            // A new file starts a document with the session GUID as its first result. An existing
            // one is read back and gets a result header only when none has this GUID, which is how
            // a second save of one session updates rather than duplicates it. Each record then
            // goes in as a nameplate or data tag var under the active GUID.
            PdbXmlGenerator MmData;
            if (!File.Exists(file))
            {
                MmData = new PdbXmlGenerator();
                MmData.SetPdbXmlDocAttributes();
                MmData.SetTestGUID(0, map.ActiveTestGUID);
            }
            else
            {
                MmData = PdbXmlGenerator.ReadPdbXml(file);
                if (!MmData.DocumentpdbXml.ResultHeaders.Any(x => x.ResultGuid.Equals(map.ActiveTestGUID)))
                {
                    MmData.AddResult(map.ActiveTestGUID, 0);
                }
            }
            MmData.SetAssetAttributesForDoc(map.FormGUID, "", "");
            foreach (var TagRec in map)
            {
                if (TagRec.bNamplateData)
                {
                    MmData.AddNameplateTagVar(TagRec.Name, TagRec.m_sValue, map.ActiveTestGUID);
                }
                else
                {
                    MmData.AddDataTagVar(TagRec.Name, TagRec.m_sValue, map.ActiveTestGUID);
                }
            }
            MmData.WritePdbXml(file);
        }

        private static TagMapCollection NewSession(string serial, string volts)
        {
            // Records join the map passed to their constructor; the true argument marks Serial as
            // nameplate data, as the read-back asserts.
            var Map = new TagMapCollection { FormGUID = "form-1", ActiveTestGUID = PdbXmlGenerator.GetRandomPdbXmlGUID() };
            new TagMapRecord("Serial", Map, true).m_sValue = serial;
            new TagMapRecord("Volts", Map).m_sValue = volts;
            return Map;
        }

        [Fact]
        public void SavedSessionReadsBackWithNamesValuesDateAndNameplateFlag()
        {
            var Map = NewSession("SN-7", "12.5");
            // Taken before saving, so the stored test date can be checked to lie between this and
            // now, with a second of slack each way.
            var Before = DateTime.Now;
            SaveSession(Map, m_File);
            // Saving the same session again updates its values instead of adding tag vars.
            Map.FindTag("Volts").m_sValue = "13";
            SaveSession(Map, m_File);

            var Header = Assert.Single(PdbXmlGenerator.ReadPdbXml(m_File).DocumentpdbXml.ResultHeaders);
            Assert.Equal(Map.ActiveTestGUID, Header.ResultGuid);
            Assert.InRange(Header.TestDate.Value, Before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            Assert.Collection(Header.TagVars,
                v => { Assert.Equal("Serial", v.TagName); Assert.Equal("SN-7", v.TagValue); Assert.True(v.IsNameplate); },
                v => { Assert.Equal("Volts", v.TagName); Assert.Equal("13", v.TagValue); Assert.False(v.IsNameplate); });
        }

        [Fact]
        public void SecondSessionIsAppendedAndKeepsTheFirst()
        {
            var First = NewSession("SN-1", "1");
            var Second = NewSession("SN-2", "2");
            SaveSession(First, m_File);
            SaveSession(Second, m_File);

            var Headers = PdbXmlGenerator.ReadPdbXml(m_File).DocumentpdbXml.ResultHeaders;
            // Headers keep the order the sessions were saved in.
            Assert.Equal(new[] { First.ActiveTestGUID, Second.ActiveTestGUID }, Headers.Select(x => x.ResultGuid));
            Assert.Equal(new[] { "SN-1", "1" }, Headers[0].TagVars.Select(x => x.TagValue));
            Assert.Equal(new[] { "SN-2", "2" }, Headers[1].TagVars.Select(x => x.TagValue));
        }

        [Fact]
        public void ReadPdbXmlThrowsOnAFileThatIsNotPdbXml()
        {
            File.WriteAllText(m_File, "Volts,12");
            Assert.ThrowsAny<Exception>(() => PdbXmlGenerator.ReadPdbXml(m_File));
        }

        [Fact]
        public void SaveToCsvSkipsUnsetAndXxPlaceholders()
        {
            var Map = new TagMapCollection();
            new TagMapRecord("Volts", Map).m_sValue = "12";
            // Records named UnSet and XX are left out of the CSV; the others are written as
            // name,value lines ending in \n, in the order they were added.
            new TagMapRecord("UnSet", Map).m_sValue = "1";
            new TagMapRecord("XX", Map).m_sValue = "2";
            new TagMapRecord("Amps", Map).m_sValue = "3";

            Map.SaveToCsv(m_File);

            Assert.Equal("Volts,12\nAmps,3\n", File.ReadAllText(m_File));
        }

        [Fact]
        public void ValueSetAsAnIntReadsBackAsANumber()
        {
            var Count = new TagMapRecord("Count", new TagMapCollection());
            Count.m_iValue = 5;

            Assert.Equal(5.0, Count.m_dValue);
        }

        [Fact]
        public void FindTagAndLoadFromPdbVarUseDefaultOrAlternateNames()
        {
            // bUseAltTags is static and shared by all tests, so its value is put back in finally.
            var Saved = TagMapRecord.bUseAltTags;
            try
            {
                var Map = new TagMapCollection();
                var Volts = new TagMapRecord("Volts", "Volts", "V1", Map);
                var Amps = new TagMapRecord("Amps", "Amps", "A1", Map);

                TagMapRecord.bUseAltTags = false;
                // Lookup ignores case; with alternate tags off, only the default name matches.
                Assert.Same(Volts, Map.FindTag("volts"));
                Assert.Null(Map.FindTag("V1"));

                TagMapRecord.bUseAltTags = true;
                Assert.Same(Volts, Map.FindTag("v1"));
                Assert.Null(Map.FindTag("Volts"));
                // A true second argument makes the lookup use the default name even with alternate
                // tags on.
                Assert.Same(Volts, Map.FindTag("Volts", true));

                // Looks up by default name even with alternate tags on, and clears the others.
                Map.LoadFromPdbVar("Volts,VX;Missing,M;bad");
                Assert.Equal("VX", Volts.m_AlternateName);
                Assert.Equal("", Amps.m_AlternateName);
                Assert.Same(Volts, Map.FindTag("vx"));
            }
            finally
            {
                TagMapRecord.bUseAltTags = Saved;
            }
        }
    }
}
