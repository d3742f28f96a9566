using System.ComponentModel;

namespace PelneRix
{
    /// <summary>
    /// A named value of the form, bound to the controls that carry its tag.
    /// </summary>
    public class TagValue : INotifyPropertyChanged
    {
        private string m_Value;

        public event PropertyChangedEventHandler PropertyChanged;

        public TagValue(string tag, string value)
        {
            Tag = tag;
            m_Value = value;
        }

        public string Tag { get; set; }

        public string Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Num"));
            }
        }

        /// <summary>
        /// The value as a number, 0 when it is not one.
        /// </summary>
        public double Num
        {
            get { return mg.DoubleTryParse(m_Value); }
        }
    }
}
