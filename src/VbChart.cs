namespace PelneRix
{
    /// <summary>
    /// Vb callable class to access a LinearChart.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class VbChart
    {
        private LinearChart _chart;
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="chart"></param>
        public VbChart(LinearChart chart)
        {
            // All calls forward to this chart; the wrapper adds nothing beyond a COM-visible
            // surface for scripts.
            _chart = chart;
        }

        /// <summary>
        /// Adds a point to a trace.  
        /// Trace autmaticalyy continues to expand to right.
        /// Y Axis adjusts to largest and smallest Y valuse. 
        /// </summary>
        /// <param name="Name">Name of the trace</param>
        /// <param name="X">X Value.  Increment this for each call.</param>
        /// <param name="Y">Y value to set</param>
        /// <param name="Color">Color for the trace</param>
        public void AddToTrace(string Name, double X, double Y, string Color)
        {
            // The color name goes through mg.ColorFromString, so an unknown name throws instead of
            // falling back to a default.
            _chart.AddToTrace(Name, X, Y, PelneRix.mg.ColorFromString(Color));
        }

        /// <summary>
        /// Function to add one or more traces to the chart.  Color is application controlled.
        /// Results from adding new tracess are controlled by the config strings and what's already
        /// on the chart.
        /// </summary>
        /// <param name="Cmds">Format => "Name1=Units;Name2=Units..."</param>
        public void NewTrace(string Cmds)
        {
            // The whole command string is passed on unparsed; its format rules belong to the
            // chart.
            _chart.NewTrace(Cmds);
        }

        /// <summary>
        /// Removes a trace from the chart.
        /// </summary>
        /// <param name="Name"></param>
        public void ClearTrace(string Name)
        {
            _chart.ClearTrace(Name);
        }
    }
}
