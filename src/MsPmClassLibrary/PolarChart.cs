using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PelneRix;

namespace MsPmClassLibrary
{
    /// <summary>
    /// Model of a PolarChart: full scale of each vector kind. Refresh reloads the chart's vectors
    /// from the value pool and redraws them.
    /// </summary>
    public class PolarChartModel : BasePropertyChangeModel
    {
        /// <summary>
        /// Voltage amplitude drawn at full radius.
        /// </summary>
        public double m_VMax;
        /// <summary>
        /// Current amplitude drawn at full radius.
        /// </summary>
        public double m_IMax;
        protected PolarChart m_Chart;

        public PolarChartModel(PolarChart chart)
        {
            m_Chart = chart;
        }

        /// <summary>
        /// Takes the tags from the chart's Tag, loads the amplitudes and angles, sets each kind's
        /// full scale to its largest amplitude and redraws the vectors.
        /// </summary>
        public override void Refresh()
        {
            m_Chart.SetTags();
            foreach (VectorLine v in m_Chart.m_Lines)
                v.LoadFromPool();
            m_VMax = m_Chart.m_Lines.Take(3).Max(l => l.m_Amp);
            m_IMax = m_Chart.m_Lines.Skip(3).Max(l => l.m_Amp);
            foreach (VectorLine v in m_Chart.m_Lines)
                v.UpdateChart();
        }
    }

    /// <summary>
    /// Phasor diagram of three voltages and three currents. Tag gives their tags as
    /// "amp,angle;amp,angle;..." in the order Va,Vb,Vc,Ia,Ib,Ic. The drawing is a 200x200 canvas
    /// centred on 100,100 and scaled to the control.
    /// </summary>
    public class PolarChart : UserControl
    {
        /// <summary>
        /// Canvas the chart and its vectors are drawn on; full scale is radius 100 around 100,100.
        /// </summary>
        public Canvas PcCanvas { get; protected set; }
        public Brush m_VBrush = Brushes.Red;
        public Brush m_IBrush = Brushes.Blue;
        public string[] m_PhaseLabels = { "A", "B", "C" };
        public PolarChartModel m_Model;
        /// <summary>
        /// Va, Vb, Vc, Ia, Ib, Ic, in the order of the tags in Tag.
        /// </summary>
        public List<VectorLine> m_Lines = new List<VectorLine>();

        public PolarChart()
        {
            PcCanvas = new Canvas { Width = 200, Height = 200 };
            Content = new Viewbox { Child = PcCanvas };

            PcCanvas.Children.Add(new Ellipse { Width = 200, Height = 200, Stroke = Brushes.Gray, StrokeThickness = 1 });
            PcCanvas.Children.Add(new Line { X1 = 0, Y1 = 100, X2 = 200, Y2 = 100, Stroke = Brushes.Gray, StrokeThickness = 1 });
            PcCanvas.Children.Add(new Line { X1 = 100, Y1 = 0, X2 = 100, Y2 = 200, Stroke = Brushes.Gray, StrokeThickness = 1 });

            for (int Phase = 0; Phase < 3; Phase++)
                m_Lines.Add(new VectorLine(this, true, Phase));
            for (int Phase = 0; Phase < 3; Phase++)
                m_Lines.Add(new VectorLine(this, false, Phase));

            m_Model = new PolarChartModel(this);
            mg.ValueModel.UserFormControl?.RegisterUserControlModel(m_Model);
        }

        /// <summary>
        /// Gives each vector its "amp,angle" tags from Tag. Tag is set after the constructor, so
        /// this is done on each refresh.
        /// </summary>
        public void SetTags()
        {
            string TagStr = Tag as string;
            if (TagStr == null)
                return;
            string[] Parts = TagStr.Split(';');
            for (int i = 0; i < Parts.Length && i < m_Lines.Count; i++)
                m_Lines[i].SetTags(Parts[i].Trim());
        }

        /// <summary>
        /// Point at Scale percent of full radius (100 = radius 100) in the direction Phase, around
        /// the centre 100,100. Unless PhaseIsTranslated, Phase is the chart's phase and is
        /// translated to the screen angle first.
        /// </summary>
        public void GetXY(double Scale, double Phase, out double X, out double Y, bool PhaseIsTranslated)
        {
            double Angle = PhaseIsTranslated ? Phase : TranslatePhase(Phase);
            X = 100 + Scale * Cos(Angle);
            Y = 100 + Scale * Sin(Angle);
        }

        /// <summary>
        /// Converts a chart phase (degrees, positive counter-clockwise) to the screen angle used by
        /// GetXY, which turns clockwise because screen y grows downwards. The result is in 0..360.
        /// </summary>
        public double TranslatePhase(double Phase)
        {
            return ((-Phase % 360) + 360) % 360;
        }

        /// <summary>
        /// Sine of an angle in degrees.
        /// </summary>
        public static double Sin(double Degrees)
        {
            return Math.Sin(Degrees * Math.PI / 180);
        }

        /// <summary>
        /// Cosine of an angle in degrees.
        /// </summary>
        public static double Cos(double Degrees)
        {
            return Math.Cos(Degrees * Math.PI / 180);
        }
    }
}
