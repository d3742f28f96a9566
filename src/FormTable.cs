using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelneRix
{
    /// <summary>
    /// A row of a form table: one TagValue per column.
    /// </summary>
    public class TableRow
    {
        public List<TagValue> TagValues = new List<TagValue>();
        /// <summary>
        /// Values read from a data file before the form asked for their column.
        /// </summary>
        public List<TagValue> DataLoadTagValues = new List<TagValue>();

        public TagValue this[string tag]
        {
            get
            {
                TagValue tv = TagValueConverter.GetTagValue(tag, TagValues);
                if (tv == null)
                {
                    tv = TagValueConverter.GetTagValue(tag, DataLoadTagValues);
                    if (tv == null)
                        tv = new TagValue(tag, "");
                    else
                        DataLoadTagValues.Remove(tv);
                    TagValues.Add(tv);
                }
                return tv;
            }
        }
    }

    /// <summary>
    /// A named table of the form; rows are 0-based.
    /// </summary>
    public class FormTable
    {
        public string Name;
        public ObservableCollection<TableRow> TableRows = new ObservableCollection<TableRow>();

        public FormTable(string name)
        {
            Name = name;
        }

        public TableRow Add()
        {
            TableRow row = new TableRow();
            TableRows.Add(row);
            return row;
        }

        public double Get(int row, string tag)
        {
            return TableRows[row][tag].Num;
        }

        public string GetStr(int row, string tag)
        {
            return TableRows[row][tag].Value;
        }

        public void Set(int row, string tag, double value)
        {
            Set(row, tag, value.ToString());
        }

        public void Set(int row, string tag, string value)
        {
            TableRows[row][tag].Value = value;
        }
    }
}
