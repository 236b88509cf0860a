using System;
using System.Windows;
using System.Windows.Controls;
using ProFlightCombat.Rhino;

namespace ProFlightCombat.Components
{
    /// <summary>
    /// Edits one axis's curve: the curve drawn from Values, and a slider for each value that the
    /// calculator reads. Values is edited in place and never replaced, so it can be copied into.
    /// </summary>
    public partial class AxisResponseCurveControl : UserControl
    {
        const int CurvePointCount = 2048;
        bool m_updatingSliders;

        public AxisResponseCurveControl()
        {
            Values = new CurveValues();
            InitializeComponent();
        }

        /// <summary>
        /// Raised on each edit, and by UpdateCurve.
        /// </summary>
        public event EventHandler ValueChanged;

        public CurveValues Values { get; private set; }

        public CurveEditor CurveEditor
        {
            get { return w_curveEditor; }
        }

        /// <summary>
        /// Shows Values again after they were copied into, and raises ValueChanged as an edit does.
        /// </summary>
        public void UpdateCurve()
        {
            m_updatingSliders = true;
            w_deadbandSlider.Value = Values.Deadband;
            w_curvatureSlider.Value = Values.Curvature;
            w_xSaturationSlider.Value = Values.XSaturation;
            w_ySaturationSlider.Value = Values.YSaturation;
            m_updatingSliders = false;

            DrawCurve();
        }

        void DrawCurve()
        {
            AxisResponseCurve curve = new AxisResponseCurve();
            curve.Curve = Values.Curve;
            curve.Curvature = Values.CurvatureForCalculator;
            curve.DeadBand = Values.DeadbandForCalculator;
            curve.SaturationX = Values.XSaturationForCalculator;
            curve.SaturationY = Values.YSaturationForCalculator;
            w_curveEditor.DrawCurve(curve.GetResponseCurve(0, CurvePointCount, 0, CurvePointCount), CurvePointCount);

            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        void Event_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_updatingSliders || w_ySaturationSlider == null)
            {
                // set by UpdateCurve, or still being built.
                return;
            }

            Values.Deadband = (int)w_deadbandSlider.Value;
            Values.Curvature = (int)w_curvatureSlider.Value;
            Values.XSaturation = (int)w_xSaturationSlider.Value;
            Values.YSaturation = (int)w_ySaturationSlider.Value;
            DrawCurve();
        }
    }
}
