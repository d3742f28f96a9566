namespace PelneRix
{
    /// <summary>
    /// The instrument that fills the form's values and tables.
    /// </summary>
    public abstract class BaseInstrument
    {
        /// <summary>
        /// Fills table with samples of the channels named in the comma list Chans, a column each.
        /// </summary>
        public abstract void GetWaveform(ref FormTable table, string Chans);

        /// <summary>
        /// The instrument's reading of tag, null when it has no such reading.
        /// </summary>
        public abstract string ReadVar(string tag);
    }
}
