using System;
using System.Collections.Generic;
using System.Linq;

namespace PelneRix
{
    /// <summary>
    /// Exposed to COM so scripts can read and write the x and y fields directly.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CurvePoint
    {
        public double x;
        public double y;

        public CurvePoint(double x, double y)
        {
            this.x = x; this.y = y;
        }
    }


    /// <summary>
    /// Exposed to COM so scripts can fill the curve and breaker settings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)] 
    public class VbScriptParams
    {
        #region aggregated properties
        public bool IsAirFrame { get; set; } = true;
        public string Manufacturer { get; set; } = "";
        public string Family { get; set; } = "";
        public string Model { get; set; } = "";
        public string TripUnit { get; set; } = "";
        public string CurveName { get; set; } = "";
        #endregion
        #region digested Vb parameter properties
        // these are curves from vb, feel free to parse them out of each farther into properties.
        public string LtCurve = "";
        public string StCurve = "";
        public string GfCurve = "";
        // these are "what vb did to the curve to arrive at these curves" for use defining the extent of this curve in the fancy coordinate areas
        public double LtMinPuTol = double.NaN;
        public double LtMaxPuTol = double.NaN;
        public double StMinPuTol = double.NaN;
        public double StMaxPuTol = double.NaN;
        public double InstMinPuTol = double.NaN;
        public double InstMaxPuTol = double.NaN;
        public double GndMinPuTol = double.NaN;
        public double GndMaxPuTol = double.NaN;
        // These are our own fancy ways to use this curve.
        // These labels will tell the user what anything means and abstract it when the breaker is AC/DC.
        public string PickupLabel { get; set; } = PelneRix.Properties.Resources.PickupLbl;
        public string CurveLabel { get; set; } = PelneRix.Properties.Resources.BandLbl;
        public string SensorRatingLbl = "";
        public string GroundSensorRatingLbl = "";
        public string FrameSizeLabel { get; set; } = "";
        public string PlugRatingLabel { get; set; } = "";
        /// <summary>
        /// Comma separated option strings, here two entries, "0" and "2".
        /// </summary>
        public string I2tOptions = "0,2";
        public string GndI2tOptions = "0,2";
        public bool AllowPickupEntry = true;
        public bool IsGroundPickupInAmps { get; set; } = true;
        #endregion
        #region Vb Parameter properties
        // And these are the options and the selections:
        public List<CurvePoint> MinCurvePoints = new List<CurvePoint>();
        public List<CurvePoint> MaxCurvePoints = new List<CurvePoint>();
        /// <summary>
        /// Both arrays hold 300 slots so script code can index them without resizing;
        /// LoadCsharpPoints fills every slot.
        /// </summary>
        public Object[] MaxCurve = new object[300];
        public Object[] MinCurve = new object[300];

        /// <summary>
        /// Clears both lists and refills each with 300 zero points. The same CurvePoint object goes
        /// into the list and into the matching array slot, so a write through either one shows in
        /// the other.
        /// </summary>
        public void LoadCsharpPoints(List<CurvePoint> Min, List<CurvePoint> Max)
        {
            Min.Clear();
            Max.Clear();
            for(int i=0; i < MinCurve.Length; i++)
            {
                CurvePoint pt = new CurvePoint(0, 0);
                Min.Add(pt);
                MinCurve[i] = pt;
                // A fresh point for the max side keeps the min and max curves from sharing one
                // object.
                pt = new CurvePoint(0, 0);
                Max.Add(pt);
                MaxCurve[i] = pt;
            }
        }

        /// <summary>
        /// Counts of meaningful points; the arrays always hold 300, so only the first NumMinPoints
        /// or NumMaxPoints entries carry data.
        /// </summary>
        public int NumMinPoints { get; set; }
        public int NumMaxPoints { get; set; }
        public string LtCurveOptions { get; set; }
        public string LtPickupOptions { get; set; }
        public string StCurveOptions { get; set; }
        public string StPickupOptions { get; set; }
        public string GroundCurveOptions { get; set; }
        public string InstOptions { get; set; }
        public bool IsAmpCurve { get; set; } 
        public bool IsGndAmpCurve { get; set; }
        public bool IsPickupInAmps { get; set; }
        public string GroundPickupOptions { get; set; }
        #endregion
        #region other parameters

        public bool HasGroundSensor;

        public double LtPickup;
        // These are what is required for this curve the first time.
        public double StPickup;
        public double InstPickup;
        public string GfPickup;
        public int I2t_In;
        public int GroundI2t_In;
        public double SensorRating;
        public double GroundSensorRating;
        public double PlugRating;
        public double FrameSize;
        public bool PlugRatingEnabled;
        public bool FrameAsMultEnabled;
        public bool AllowDelayEntry;
        public bool IsShortTimePuMultOfLt;
        public bool IsInstPuMultOfLt;
        public string LogLines = "";
        public string PhaseCurveRef;
        public string GroundCurveRef;
        public double LtDelay;
        public double StDelay;
        public double GfDelay;
        #endregion
    } // end class
}
