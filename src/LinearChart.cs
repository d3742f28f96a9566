using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelneRix
{
    /// <summary>
    /// Chart of named traces that scripts fill through VbChart. All traces share one X axis, from
    /// the smallest to the largest x, and one Y axis, from the smallest to the largest y, of all
    /// their points. The canvas is redrawn on each change and on each size change.
    /// </summary>
    public class LinearChart : UserControl
    {
        /// <summary>
        /// One trace: its name, units, colour and points in the order they were added.
        /// </summary>
        protected class Trace
        {
            public string Name;
            public string Units = "";
            public Brush Color;
            public List<Point> Points = new List<Point>();
        }

        /// <summary>
        /// Colours given to new traces in turn.
        /// </summary>
        protected static readonly Brush[] m_Palette =
        {
            Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.DarkOrange, Brushes.Purple, Brushes.Brown
        };

        protected Canvas m_Canvas;
        protected List<Trace> m_Traces = new List<Trace>();
        protected int m_NextColor = 0;

        public LinearChart()
        {
            m_Canvas = new Canvas { ClipToBounds = true };
            Content = m_Canvas;
            SizeChanged += (s, e) => Redraw();
        }

        /// <summary>
        /// Adds the traces named in Cmds, "Name1=Units;Name2=Units". A trace that already exists
        /// keeps its points and takes the new units. An item without "=" has no units.
        /// </summary>
        public void NewTrace(string Cmds)
        {
            foreach (string Cmd in Cmds.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] Parts = Cmd.Split(new char[] { '=' }, 2);
                string Name = Parts[0].Trim();
                if (Name.Length == 0)
                    continue;
                Trace t = GetTrace(Name) ?? AddTrace(Name);
                t.Units = (Parts.Length > 1) ? Parts[1].Trim() : "";
            }
            Redraw();
        }

        /// <summary>
        /// Adds the point (X,Y) to the trace, creating the trace when it is missing; the trace
        /// takes the given colour.
        /// </summary>
        public void AddToTrace(string Name, double X, double Y, Brush Color)
        {
            Trace t = GetTrace(Name) ?? AddTrace(Name);
            if (Color != null)
                t.Color = Color;
            t.Points.Add(new Point(X, Y));
            Redraw();
        }

        /// <summary>
        /// Removes the trace and its points; an unknown name does nothing.
        /// </summary>
        public void ClearTrace(string Name)
        {
            Trace t = GetTrace(Name);
            if (t != null)
                m_Traces.Remove(t);
            Redraw();
        }

        protected Trace GetTrace(string Name)
        {
            return m_Traces.FirstOrDefault(t => string.Equals(t.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        protected Trace AddTrace(string Name)
        {
            Trace t = new Trace { Name = Name, Color = m_Palette[m_NextColor++ % m_Palette.Length] };
            m_Traces.Add(t);
            return t;
        }

        /// <summary>
        /// Draws the plot frame, the axis ranges as text, one polyline per trace and a legend of
        /// each trace's name and units.
        /// </summary>
        protected void Redraw()
        {
            m_Canvas.Children.Clear();
            double CanvasWidth = m_Canvas.ActualWidth;
            double CanvasHeight = m_Canvas.ActualHeight;

            // Room on the left for the Y range and below for the X range.
            double Left = 50;
            double Top = 5;
            double Right = CanvasWidth - 5;
            double Bottom = CanvasHeight - 20;
            if (Right <= Left || Bottom <= Top)
                return;

            Rectangle Frame = new Rectangle
            {
                Width = Right - Left,
                Height = Bottom - Top,
                Stroke = Brushes.Gray,
                StrokeThickness = 1
            };
            Canvas.SetLeft(Frame, Left);
            Canvas.SetTop(Frame, Top);
            m_Canvas.Children.Add(Frame);

            List<Point> All = m_Traces.SelectMany(t => t.Points).ToList();
            if (All.Count > 0)
            {
                double XMin = All.Min(p => p.X);
                double XMax = All.Max(p => p.X);
                double YMin = All.Min(p => p.Y);
                double YMax = All.Max(p => p.Y);
                // A single value still needs a range to scale into.
                double XSpan = (XMax > XMin) ? XMax - XMin : 1;
                double YSpan = (YMax > YMin) ? YMax - YMin : 1;

                AddText(YMax.ToString("G5"), Brushes.Black, 0, Top, Left - 4, TextAlignment.Right);
                AddText(YMin.ToString("G5"), Brushes.Black, 0, Bottom - 16, Left - 4, TextAlignment.Right);
                AddText(XMin.ToString("G5"), Brushes.Black, Left, Bottom + 2, 100, TextAlignment.Left);
                AddText(XMax.ToString("G5"), Brushes.Black, Right - 100, Bottom + 2, 100, TextAlignment.Right);

                foreach (Trace t in m_Traces)
                {
                    Polyline Poly = new Polyline { Stroke = t.Color, StrokeThickness = 1.5 };
                    foreach (Point p in t.Points)
                    {
                        Poly.Points.Add(new Point(Left + (p.X - XMin) / XSpan * (Right - Left),
                                                  Bottom - (p.Y - YMin) / YSpan * (Bottom - Top)));
                    }
                    m_Canvas.Children.Add(Poly);
                }
            }

            double LegendTop = Top + 2;
            foreach (Trace t in m_Traces)
            {
                string Text = (t.Units.Length > 0) ? t.Name + " (" + t.Units + ")" : t.Name;
                AddText(Text, t.Color, Left + 4, LegendTop, Math.Max(0, Right - Left - 8), TextAlignment.Left);
                LegendTop += 16;
            }
        }

        protected void AddText(string Text, Brush Color, double X, double Y, double TextWidth, TextAlignment Alignment)
        {
            TextBlock tb = new TextBlock
            {
                Text = Text,
                Foreground = Color,
                Width = TextWidth,
                TextAlignment = Alignment,
                FontSize = 11
            };
            Canvas.SetLeft(tb, X);
            Canvas.SetTop(tb, Y);
            m_Canvas.Children.Add(tb);
        }
    }
}
