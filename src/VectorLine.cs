/*
 * Draws one phasor on a PolarChart as a line, an arrowhead polygon and a label, all added to the
 * chart canvas in the voltage or current brush. SetTags names the value-model tags, LoadFromPool
 * reads amplitude and angle through them, and UpdateChart or Set positions the shapes. Amplitude
 * is scaled against the chart's maximum. All three shapes stay hidden unless the computed tip lies
 * away from (100,100).
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MsPmClassLibrary;

namespace PelneRix
{
    public class VectorLine
    {
       
        protected Line m_Line;
        protected Polygon m_Head;
        protected PolarChart m_Chart;
        public ChartLabel m_Label;
        protected Brush m_Color;
        protected bool m_bVoltage;
        /// <summary>
        /// Index into m_Chart.m_PhaseLabels, which supplies the label text.
        /// </summary>
        protected int m_PhaseNdx;
        public double m_Amp;
        public double m_Angle;
        public string m_AmpTag;
        public string m_AngleTag;

        public VectorLine( PolarChart pc, bool bVoltage, int Phase )
        {
            m_bVoltage = bVoltage;
            m_PhaseNdx = Phase;
            m_Chart    = pc;
            Init();
        }

        public void Init()
        {
            if ( m_Line != null )
            {
                m_Line = null;
                m_Head = null;
                m_Label = null;
            }
            m_Color = (m_bVoltage)? m_Chart.m_VBrush : m_Chart.m_IBrush;
            // Both ends start at (100,100), which IsVisible treats as not drawn. Set moves only
            // X1/Y1, so the line always runs from (100,100) to the tip.
            m_Line = new Line
            {
                StrokeThickness = 4,
                X2 = 100,
                Y2 = 100,
                X1 = 100,
                Y1 = 100,
                StrokeDashArray = new DoubleCollection { 2, 0 }

            };

            m_Label = new ChartLabel();
            m_Label.Content = m_Chart.m_PhaseLabels[ m_PhaseNdx ];
            Canvas.SetLeft(m_Label, 100);
            Canvas.SetTop(m_Label,  100);
            m_Chart.PcCanvas.Children.Add(m_Label );

            m_Head = new Polygon();
            m_Line.Visibility = Visibility.Hidden;
            m_Label.Visibility = Visibility.Hidden;
            m_Head.Visibility = Visibility.Hidden;
            m_Head.Stroke = m_Color;
            m_Head.Fill = m_Color;
            m_Line.Stroke = m_Color;
            m_Label.Foreground = m_Color;
            m_Chart.PcCanvas.Children.Add(m_Head);
            m_Chart.PcCanvas.Children.Add(m_Line);
           }
        
        /// <summary>
        /// The tags are set by SetTags, so call it first.
        /// </summary>
        public void LoadFromPool()
        {
            m_Amp   = mg.ValueModel.GetDouble( m_AmpTag );
            m_Angle = mg.ValueModel.GetDouble( m_AngleTag );
        }

        public void UpdateChart()
        {
            Set(m_Amp,m_Angle);
        }

        protected bool IsVisible()
        {
            return (m_Line.X1 != 100 || m_Line.Y1 != 100 );
        }

        /// <summary>
        /// Expects "ampTag,angleTag". Any other form is ignored and the previous tags are kept.
        /// </summary>
        public void SetTags( string s )
        {
            var T = s.Split(new char[] {','});
            if ( T.Count() == 2 )
            {
                m_AmpTag = T[0];
                m_AngleTag = T[1];
            }
        }

        /// <summary>
        /// Full-scale value that amplitudes are divided by. It is virtual so that derived lines can
        /// use another base.
        /// </summary>
        protected virtual double GetBase()
        {
            return (m_bVoltage) ? m_Chart.m_Model.m_VMax : m_Chart.m_Model.m_IMax;
        }

        /// <summary>
        /// Amplitude is turned into a share of 100: Amp 60 against Base 120 gives Vscale 50. If
        /// Base or Amp is zero or below, all three shapes are hidden.
        /// </summary>
        public void Set( double Amp, double Phase )
        {
            var Base       = GetBase();
            var newVisible = Visibility.Hidden;
            if ( Base > 0 && Amp > 0 )
            {
                var Vscale = Amp / Base * 100;
                double X1, Y1;
                m_Chart.GetXY( Vscale, Phase, out X1, out Y1,false);
                m_Line.X1 = X1;
                m_Line.Y1 = Y1;

                m_Head.Points.Clear();
                m_Head.Points.Add(new Point(m_Line.X1, m_Line.Y1) );

                // The head's base is 12 units back from the tip and its notch 7 back, which makes
                // a swept-back arrowhead.
                var HeadBaseBack = 12.0;
                var HeadNotchBack = 7.0;
                double Xh, Yh;
                m_Chart.GetXY(Vscale - HeadBaseBack, Phase, out Xh, out Yh, false );

                double Xp, Yp;
                m_Chart.GetXY(Vscale - HeadNotchBack, Phase, out Xp, out Yp, false );

                var HeadSize    = 10;
                var PolarPhase    = m_Chart.TranslatePhase(Phase);
                // Offsets taken at Phase and at Phase+180 point in opposite directions, so the two
                // side corners fall on either side of the line.
                var X            = PolarChart.Sin(PolarPhase) * HeadSize;
                var Y            = PolarChart.Cos(PolarPhase) * HeadSize;

                m_Head.Points.Add(new Point(Xh + X, Yh - Y));
                m_Head.Points.Add(new Point(Xp, Yp));

                var X2 = PolarChart.Sin(PolarPhase + 180) * HeadSize;
                var Y2 = PolarChart.Cos(PolarPhase + 180) * HeadSize;
                m_Head.Points.Add(new Point(Xh + X2, Yh - Y2));

                // The label sits 20 units back from the tip, behind the arrowhead.
                var LabelBack = 20.0;
                m_Chart.GetXY(Vscale - LabelBack, Phase, out Xh, out Yh, false);

                m_Label.Content = m_Chart.m_PhaseLabels[m_PhaseNdx];
                m_Label.SetPosition(PolarPhase, Xh, Yh);
                // A tip that lands exactly on (100,100) still leaves everything hidden.
                newVisible = IsVisible() ? Visibility.Visible : Visibility.Hidden;
            }
            m_Line.Visibility  = newVisible;
            m_Label.Visibility = newVisible;
            m_Head.Visibility  = newVisible;
        }


    }
}
