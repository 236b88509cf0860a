using System;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;

namespace ProFlightCombat.Rhino
{
    /// <summary>
    /// Calculates an axis's response curve. Each half of the axis, from the centre out, is shaped
    /// alike: no output within DeadBand of the centre, then a rise that reaches SaturationY at
    /// SaturationX and stays there. All four values are fractions of a half (0..1); Curvature
    /// bends the line from straight (0) to a cubic (1) that is flatter near the centre. Linear is
    /// the only curve kind.
    /// </summary>
    public class AxisResponseCurve
    {
        public CurveType Curve { get; set; }

        public double Curvature { get; set; }

        public double DeadBand { get; set; }

        public double SaturationX { get; set; }

        public double SaturationY { get; set; }

        /// <summary>
        /// One output for each input from inputMin up to, not including, inputMax; the centres of
        /// the two ranges match.
        /// </summary>
        public int[] GetResponseCurve(int inputMin, int inputMax, int outputMin, int outputMax)
        {
            int[] values = new int[inputMax - inputMin];
            double inputHalf = (inputMax - inputMin) / 2.0;
            double outputHalf = (outputMax - outputMin) / 2.0;

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = (int)Math.Round(outputMin + outputHalf + Respond((i - inputHalf) / inputHalf) * outputHalf);
            }

            return values;
        }

        /// <summary>
        /// The device's table for an axis of bitCount bits: for each raw value from 0 to
        /// 2^bitCount - 1 in turn, the value the axis reports for it, as 16 bits big-endian. The
        /// curve is centred on centerIndex: the raw values below it span 0..centerIndex, those above
        /// it centerIndex..2^bitCount - 1, and the output keeps the same centre.
        /// </summary>
        public byte[] GetResponseCurveData(int bitCount, int centerIndex)
        {
            int count = 1 << bitCount;
            int max = count - 1;
            byte[] data = new byte[count * 2];

            for (int raw = 0; raw < count; raw++)
            {
                int half = raw < centerIndex ? centerIndex : max - centerIndex;
                double response = half == 0 ? 0.0 : Respond((raw - centerIndex) / (double)half);
                int value = Math.Max(0, Math.Min(max, (int)Math.Round(centerIndex + response * half)));
                data[raw * 2] = (byte)(value >> 8);
                data[raw * 2 + 1] = (byte)value;
            }

            return data;
        }

        // input and result run from -1 to 1, 0 being the centre.
        double Respond(double input)
        {
            double distance = Math.Abs(input);
            if (distance <= DeadBand)
            {
                return 0.0;
            }

            double rise = SaturationX > DeadBand ? Math.Min(1.0, (distance - DeadBand) / (SaturationX - DeadBand)) : 1.0;
            double shaped = (1.0 - Curvature) * rise + Curvature * rise * rise * rise;
            return Math.Sign(input) * SaturationY * shaped;
        }
    }
}
