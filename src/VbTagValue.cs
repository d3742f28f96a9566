namespace PelneRix
{
    /// <summary>
    /// VB tagged value class.  
    /// Usefull for accessing text and numbers without convitual language.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class VbTagValue
    {
        TagValue _tagValue;
        public VbTagValue(TagValue tagValue)
        {
            // This wrapper keeps no copy; reads and writes go straight to the wrapped TagValue.
            _tagValue = tagValue;
        }

        public double Num
        {
            get { return _tagValue.Num; }
            // Numbers are stored back as text using the current culture's format, so Num reads
            // back through the TagValue's own parsing.
            set { _tagValue.Value = value.ToString(); }
        }
        public string Str
        {
            get { return _tagValue.Value; }
            set { _tagValue.Value = value; }
        }
    }
}
