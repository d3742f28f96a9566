using System.Collections.Generic;

namespace PelneRix
{
    /// <summary>
    /// A TestPicker of the given width that gives the picked item by index and by text.
    /// </summary>
    public class Picker : TestPicker
    {
        private List<string> m_Items;

        public Picker(List<string> items, int width) : base(items)
        {
            m_Items = items;
            MinWidth = width;
        }

        /// <summary>
        /// Shown as the picker's tool tip.
        /// </summary>
        public string HelpText
        {
            set { ToolTip = value; }
        }

        public int RetVal
        {
            get { return SelectedIndex; }
        }

        public string RetValStr
        {
            get { return m_Items[SelectedIndex]; }
        }

        /// <summary>
        /// True unless the picker was cancelled.
        /// </summary>
        public new bool? ShowDialog()
        {
            base.ShowDialog();
            return !Canceled;
        }
    }
}
