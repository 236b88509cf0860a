using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFlightCombat.Components
{
    /// <summary>
    /// Draws a response curve over its whole area (input from left to right, output from bottom to
    /// top) and a crosshair at a point given as fractions of both.
    /// </summary>
    public class CurveEditor : Canvas
    {
        readonly Polyline m_curve = new Polyline { Stroke = Brushes.Black, StrokeThickness = 2 };
        readonly Line m_crosshairX = new Line { Stroke = Brushes.Red };
        readonly Line m_crosshairY = new Line { Stroke = Brushes.Red };
        int[] m_values = new int[0];
        int m_range = 1;
        double m_x;
        double m_y;

        public CurveEditor()
        {
            Background = Brushes.White;
            ClipToBounds = true;
            Children.Add(m_curve);
            Children.Add(m_crosshairX);
            Children.Add(m_crosshairY);
            SizeChanged += (sender, e) =>
            {
                Redraw();
                PlaceCrosshair();
            };
        }

        /// <summary>
        /// Mirrors the crosshair through the centre, for an axis that reports the other way round.
        /// </summary>
        public bool ReverseCrosshairDirection { get; set; }

        public Visibility CrosshairVisibility
        {
            get { return m_crosshairX.Visibility; }
            set
            {
                m_crosshairX.Visibility = value;
                m_crosshairY.Visibility = value;
            }
        }

        /// <summary>
        /// values are outputs from 0 to range for evenly spread inputs.
        /// </summary>
        public void DrawCurve(int[] values, int range)
        {
            m_values = values;
            m_range = range;
            Redraw();
        }

        public void UpdateCrossHairPosition(double x, double y)
        {
            m_x = x;
            m_y = y;
            PlaceCrosshair();
        }

        void Redraw()
        {
            PointCollection points = new PointCollection(m_values.Length);
            for (int i = 0; i < m_values.Length; i++)
            {
                points.Add(new Point(i * ActualWidth / m_values.Length, (1.0 - (double)m_values[i] / m_range) * ActualHeight));
            }
            m_curve.Points = points;
        }

        void PlaceCrosshair()
        {
            double x = ReverseCrosshairDirection ? 1.0 - m_x : m_x;
            double y = ReverseCrosshairDirection ? 1.0 - m_y : m_y;
            m_crosshairX.X1 = m_crosshairX.X2 = x * ActualWidth;
            m_crosshairX.Y1 = 0;
            m_crosshairX.Y2 = ActualHeight;
            m_crosshairY.X1 = 0;
            m_crosshairY.X2 = ActualWidth;
            m_crosshairY.Y1 = m_crosshairY.Y2 = (1.0 - y) * ActualHeight;
        }
    }
}
