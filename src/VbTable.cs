namespace PelneRix
{
    /// <summary>
    /// VB callable class to access table data.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class VbTable
    {
        private FormTable _table;
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="table"></param>
        public VbTable(FormTable table)
        {
            // Scripts use 1-based rows while the table is 0-based, so every accessor subtracts
            // one.
            _table = table;
        }
        /// <summary>
        /// Gets a value of a cell.
        /// </summary>
        /// <param name="Ndx">1 based row index</param>
        /// <param name="tag">Column name</param>
        /// <returns></returns>
        public double Get(int Ndx, string tag)
        {
            // Row 0 or a negative row is treated as "no row" and returns 0 instead of reaching the
            // table; rows past the end are not checked here.
            if (Ndx > 0)
                return _table.Get(Ndx - 1, tag);
            return 0;
        }
        /// <summary>
        /// Gets a value of a cell as a string.
        /// </summary>
        /// <param name="Ndx">1 based row index</param>
        /// <param name="tag">Column name</param>
        /// <returns></returns>
        public string GetStr(int Ndx, string tag)
        {
            // Out-of-range low rows give an empty string, matching Get returning 0.
            if (Ndx > 0)
                return _table.GetStr(Ndx - 1, tag);
            return "";
        }
        /// <summary>
        /// Sets a value of a cell
        /// </summary>
        /// <param name="Ndx">1 based row index</param>
        /// <param name="tag">Column name</param>
        /// <param name="value">Value to set</param>
        public void Set(int Ndx, string tag, double value)
        {
            // Writes to row 0 or below are silently dropped.
            if (Ndx > 0)
                _table.Set(Ndx - 1, tag, value);
        }
        /// <summary>
        /// Sets a string value to cell
        /// </summary>
        /// <param name="Ndx">1st based row index</param>
        /// <param name="tag">Column name</param>
        /// <param name="value">Value to set</param>
        public void Set(int Ndx, string tag, string value)
        {
            // Same rule as the numeric Set: rows below 1 are ignored without error.
            if (Ndx > 0)
                _table.Set(Ndx - 1, tag, value);
        }
    }
}
