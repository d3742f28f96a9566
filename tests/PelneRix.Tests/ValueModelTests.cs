/*
 * Exercises the value model: FormTable rows with late-bound columns, subform files compared by
 * timestamp, waveform capture from the simulated instrument, and UserValueModel reads that fill
 * variables from it. The simulated instrument gives 120 V, which the assertions use as the
 * expected reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelneRix;
using Xunit;

namespace PelneRix.Tests
{
    public class ValueModelTests
    {
        [Fact]
        public void TableRowTakesValueLoadedBeforeItsColumnExisted()
        {
            FormTable table = new FormTable("Readings");
            TableRow row = table.Add();
            // A value waiting in DataLoadTagValues moves into the row when its column is first
            // read, and column names match regardless of case.
            row.DataLoadTagValues.Add(new TagValue("Point", "A1"));

            Assert.Equal("A1", table.GetStr(0, "point"));
            Assert.Empty(row.DataLoadTagValues);
            table.Set(0, "Point", 2.5);
            Assert.Equal(2.5, table.Get(0, "POINT"));
            // Set overwrote the moved value instead of adding a second one.
            Assert.Single(row.TagValues);
        }

        [Fact]
        public void SubformLoadedObjComparesTimesAndWritesStampedContent()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                // WriteLocal stamps the file with m_TimeStamp, so IsNewer and IsOlder compare the
                // file with this value.
                DateTime stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                SubformLoadedObj form = new SubformLoadedObj("Main", dir);
                form.m_FileContent = "<StackPanel/>";
                form.m_TimeStamp = stamp;
                Assert.False(form.Exists());

                form.WriteLocal();
                Assert.True(form.Exists());
                Assert.Equal("<StackPanel/>", File.ReadAllText(Directory.GetFiles(dir).Single()));
                Assert.False(form.IsNewer());
                Assert.False(form.IsOlder());

                // A difference of 2 s still counts as equal while 3 s does not, in both
                // directions.
                form.m_TimeStamp = stamp.AddSeconds(2);
                Assert.False(form.IsNewer());
                form.m_TimeStamp = stamp.AddSeconds(3);
                Assert.True(form.IsNewer());
                form.m_TimeStamp = stamp.AddSeconds(-3);
                Assert.True(form.IsOlder());
                Assert.False(form.IsNewer());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WaveformFillsTheAskedChannelsAsThreePhases()
        {
            BaseInstrument instrument = new SimInstrument();
            FormTable table = new FormTable("Wave");
            // This old row and column are gone afterwards: every row holds only the three channels
            // asked for.
            table.Add()["Old"].Value = "1";

            instrument.GetWaveform(ref table, "Va,Vb,Vc");

            Assert.True(table.TableRows.Count > 10);
            Assert.All(table.TableRows, r => Assert.Equal(new[] { "Va", "Vb", "Vc" }, r.TagValues.Select(t => t.Tag)));
            Assert.All(Enumerable.Range(0, table.TableRows.Count),
                       n => Assert.Equal(0, table.Get(n, "Va") + table.Get(n, "Vb") + table.Get(n, "Vc"), 1));
            Assert.Equal(120 * Math.Sqrt(2), table.TableRows.Max(r => r["Va"].Num), 0);
        }

        [Fact]
        public void ReadAllSetsOnlyTheValuesTheInstrumentMeasures()
        {
            UserValueModel model = new UserValueModel();
            model.Instrument = new SimInstrument();
            // Empty variables are the ones ReadAll fills; Operator is not a measured name and
            // keeps its text.
            model.SetVar("Va", "");
            model.SetVar("IbAng", "");
            model.SetVar("Operator", "Tester");

            model.ReadAll();

            Assert.Equal(120, model.GetDouble("va"), 1);
            Assert.Equal(-150, model.GetDouble("IbAng"), 1);
            Assert.Equal("Tester", model.GetVar("Operator"));
            // An unknown name reads as an empty string.
            Assert.Equal("", model.GetVar("Missing"));
        }

        [Fact]
        public void LiveReadFillsEmptyValuesAndKeepsOpenedOnesUntilReadAll()
        {
            SimInstrument instrument = new SimInstrument();
            UserValueModel model = new UserValueModel();
            model.Instrument = instrument;
            model.SetVar("Va", "");

            model.UpdateLiveRead();
            Assert.Equal(120, model.GetDouble("Va"), 1);

            // Before ReadAll, a value the user set is left alone by the live read.
            model.SetVar("Va", "118.5");
            model.UpdateLiveRead();
            Assert.Equal("118.5", model.GetVar("Va"));

            model.ReadAll();
            Assert.Equal(120, model.GetDouble("Va"), 1);

            model.SetVar("Va", "118.5");
            // Changing the simulated voltage shows that the live read after ReadAll takes a fresh
            // reading over the set value rather than keeping 120.
            instrument.m_Volts = 110;
            model.UpdateLiveRead();
            Assert.Equal(110, model.GetDouble("Va"), 1);
        }

        [Fact]
        public void NumberWithUnitsKeepsItsSign()
        {
            // Built with the current culture, so the text uses that culture's decimal separator
            // and minus sign.
            string text = (-12.5).ToString() + " V";

            Assert.Equal(-12.5, mg.DoubleTryParseStrip(text));
        }
    }
}
