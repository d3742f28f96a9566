using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace PelneRix
{
    /// <summary>
    /// The values and tables of the loaded form (mg.ValueModel), filled by the instrument and
    /// saved to a data file.
    /// </summary>
    public class UserValueModel : INotifyPropertyChanged
    {
        public UserForm UserFormControl;
        public Window UserFormWindow;
        public BaseInstrument Instrument;
        public List<TagValue> SingleValues = new List<TagValue>();
        public List<FormTable> Tables = new List<FormTable>();
        /// <summary>
        /// Image files of the loaded form, relative to the forms folder.
        /// </summary>
        public List<string> m_FormImages = new List<string>();
        public string LoadErrors = "";
        public List<string> BadForms = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AddLoadErrMsg(string Msg)
        {
            LoadErrors += Msg + "\n";
        }

        public string GetVar(string Tag)
        {
            TagValue tv = TagValueConverter.GetTagValue(Tag, SingleValues);
            return (tv == null) ? "" : tv.Value;
        }

        public void SetVar(string Tag, string Value)
        {
            TagValue tv = TagValueConverter.GetTagValue(Tag, SingleValues);
            if (tv == null)
                SingleValues.Add(new TagValue(Tag, Value));
            else
                tv.Value = Value;
        }

        public double GetDouble(string Tag)
        {
            TagValue tv = TagValueConverter.GetTagValue(Tag, SingleValues);
            return (tv == null) ? 0 : tv.Num;
        }

        public FormTable GetTable(string Name)
        {
            return Tables.FirstOrDefault(t => string.Equals(t.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void AddRow(string TableName)
        {
            GetTable(TableName)?.Add();
        }

        /// <summary>
        /// Removes the last row of the table.
        /// </summary>
        public void DeleteRow(string TableName)
        {
            FormTable table = GetTable(TableName);
            if (table != null && table.TableRows.Count > 0)
                table.TableRows.RemoveAt(table.TableRows.Count - 1);
        }

        /// <summary>
        /// Forgets the values, tables and bad forms of the last form, before a new one loads.
        /// </summary>
        public void ClearData()
        {
            SingleValues.Clear();
            Tables.Clear();
            BadForms.Clear();
        }

        /// <summary>
        /// Empties every value and removes every table row; the form stays.
        /// </summary>
        public void ResetData()
        {
            foreach (TagValue tv in SingleValues)
                tv.Value = "";
            foreach (FormTable table in Tables)
                table.TableRows.Clear();
        }

        /// <summary>
        /// Reads the comma separated tags from the instrument.
        /// </summary>
        public void ReadFields(string List)
        {
            foreach (string tag in List.Split(','))
            {
                string reading = Instrument?.ReadVar(tag.Trim());
                if (reading != null)
                    SetVar(tag.Trim(), reading);
            }
        }

        /// <summary>
        /// Reads every value of the form that the instrument measures.
        /// </summary>
        public void ReadAll()
        {
            foreach (TagValue tv in SingleValues.ToList())
            {
                string reading = Instrument?.ReadVar(tv.Tag);
                if (reading != null)
                    tv.Value = reading;
            }
        }

        /// <summary>
        /// The instrument's readings at the previous live read, by tag.
        /// </summary>
        private Dictionary<string, string> m_LiveReadings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Called by the form's timer: fills the measured values that are empty and sets those whose
        /// reading changed since the previous live read, so values opened or typed in stay.
        /// </summary>
        public void UpdateLiveRead()
        {
            foreach (TagValue tv in SingleValues.ToList())
            {
                string reading = Instrument?.ReadVar(tv.Tag);
                if (reading == null)
                    continue;
                if (string.IsNullOrEmpty(tv.Value) || (m_LiveReadings.TryGetValue(tv.Tag, out string last) && last != reading))
                    tv.Value = reading;
                m_LiveReadings[tv.Tag] = reading;
            }
        }

        /// <summary>
        /// Asks for a data file and writes the values, the tables and, when chosen, the forms and
        /// their images, in the format UserForm.OnOpenDataButton reads.
        /// </summary>
        public void Save(List<SubformLoadedObj> Subforms)
        {
            XamlSaveDialog dlg = new XamlSaveDialog(UserForm.m_DataDirectory);
            if (dlg.ShowDialog() != true)
                return;

            const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
            List<string> lines = new List<string>();
            if (Subforms.Count > 0)
                lines.Add(mg.FormToLoadKey + "," + Subforms[0].m_Name);
            foreach (TagValue tv in SingleValues)
                lines.Add(tv.Tag + "," + tv.Value);
            foreach (FormTable table in Tables)
            {
                List<string> tags = table.TableRows.SelectMany(r => r.TagValues.Concat(r.DataLoadTagValues))
                                         .Select(tv => tv.Tag).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                lines.Add(mg.TableKey + "," + table.Name + "," + table.TableRows.Count);
                lines.Add(string.Join(",", tags));
                foreach (TableRow row in table.TableRows)
                    lines.Add(string.Join(",", tags.Select(t => row[t].Value)));
            }
            if (dlg.IsSaveFormInfo)
            {
                foreach (string image in m_FormImages)
                {
                    string path = UserForm.m_FormDirectory + @"\" + image;
                    if (!File.Exists(path))
                        continue;
                    byte[] data = File.ReadAllBytes(path);
                    lines.Add(mg.ImageKey + "," + image + "," + File.GetLastWriteTimeUtc(path).ToString(TimeFormat, CultureInfo.InvariantCulture) + ","
                              + data.Length + "|" + mg.Bytes2HexString(data));
                }
                foreach (SubformLoadedObj form in Subforms)
                {
                    lines.Add(mg.SubFormKey + "," + form.m_Name + "," + form.m_TimeStamp.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    lines.Add(form.m_FileContent.TrimEnd('\r', '\n'));
                }
            }
            try
            {
                File.WriteAllLines(dlg.FilePath, lines);
            }
            catch (Exception ex)
            {
                mg.Message(Properties.Resources.FileWriteFailed + " " + ex.Message, false);
            }
        }
    }
}
