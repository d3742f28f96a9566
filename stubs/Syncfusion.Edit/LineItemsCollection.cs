// A stand-in for Syncfusion's EditControl written for this project (not the vendor's code).
using System;
using System.Collections.Generic;

namespace Syncfusion.Windows.Edit
{
    /// <summary>
    /// The lines of an EditControl's text, without their line breaks.  Empty text has no lines;
    /// text ending in a line break has an empty last line.
    /// </summary>
    public class LineItemsCollection
    {
        private List<string> m_Lines = new List<string>();
        // The offset in the text where each line starts.
        private List<int> m_Starts = new List<int>();

        internal LineItemsCollection(string text)
        {
            if (text == "")
                return;
            int start = 0;
            while (true)
            {
                m_Starts.Add(start);
                int nl = text.IndexOf('\n', start);
                if (nl < 0)
                {
                    m_Lines.Add(text.Substring(start));
                    break;
                }
                int end = (nl > start && text[nl - 1] == '\r') ? nl - 1 : nl;
                m_Lines.Add(text.Substring(start, end - start));
                start = nl + 1;
            }
        }

        public int Count
        {
            get { return m_Lines.Count; }
        }

        /// <summary>
        /// The text of a line.
        /// </summary>
        public string this[int index]
        {
            get { return m_Lines[index]; }
        }

        /// <summary>
        /// The offset in the text of a column of a line, both clamped to the text.
        /// </summary>
        internal int Offset(int line, int col)
        {
            if (m_Lines.Count == 0)
                return 0;
            line = Math.Max(0, Math.Min(line, m_Lines.Count - 1));
            col = Math.Max(0, Math.Min(col, m_Lines[line].Length));
            return m_Starts[line] + col;
        }
    }
}
