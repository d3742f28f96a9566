using System;
using System.Windows;
using System.Windows.Controls;

namespace MsPmClassLibrary
{
    /// <summary>
    /// Name label of a vector on a PolarChart canvas, kept beside the vector's shaft.
    /// </summary>
    public class ChartLabel : Label
    {
        protected double m_Angle;
        protected double m_X;
        protected double m_Y;
        protected bool m_bHasPosition = false;

        public ChartLabel()
        {
            Padding = new Thickness(0);
            FontWeight = FontWeights.Bold;
            // The label's size is only known after layout, and changes with its text, so it is
            // placed again each time its size changes.
            SizeChanged += (s, e) => Place();
        }

        /// <summary>
        /// Places the label beside the point (X,Y) of a shaft drawn at the screen angle Angle
        /// (degrees, as given by PolarChart.TranslatePhase), on the side given by (Sin, -Cos) of
        /// the angle and just clear of the shaft.
        /// </summary>
        public void SetPosition(double Angle, double X, double Y)
        {
            m_Angle = Angle;
            m_X = X;
            m_Y = Y;
            m_bHasPosition = true;
            Place();
        }

        protected void Place()
        {
            if (!m_bHasPosition)
                return;
            double Sin = PolarChart.Sin(m_Angle);
            double Cos = PolarChart.Cos(m_Angle);
            // Half the label's extent across the shaft, plus half the shaft's width and a gap.
            double Offset = ActualWidth / 2 * Math.Abs(Sin) + ActualHeight / 2 * Math.Abs(Cos) + 3;
            Canvas.SetLeft(this, m_X + Sin * Offset - ActualWidth / 2);
            Canvas.SetTop(this, m_Y - Cos * Offset - ActualHeight / 2);
        }
    }
}
