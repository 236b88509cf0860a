/*
 * Checks the curve calculator and the serialized block of CurveValues. Calculator copies a
 * CurveValues into an AxisResponseCurve through its ForCalculator conversions. The tests then
 * check the 2048-point curve and the big-endian device table that the calculator produces, and
 * that the block serializes, deserializes, compares and clones consistently.
 */
using System.Linq;
using ProFlightCombat.Rhino;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;
using Xunit;

namespace Rhino.Tests
{
    public class CurveTests
    {
        static AxisResponseCurve Calculator(CurveValues values)
        {
            return new AxisResponseCurve
            {
                Curve = values.Curve,
                Curvature = values.CurvatureForCalculator,
                DeadBand = values.DeadbandForCalculator,
                SaturationX = values.XSaturationForCalculator,
                SaturationY = values.YSaturationForCalculator,
            };
        }

        /// <summary>
        /// Decodes two bytes per entry, high byte first; for example 0x01 and 0xFF give 511.
        /// </summary>
        static int[] Table(byte[] data)
        {
            return Enumerable.Range(0, data.Length / 2).Select(i => data[i * 2] << 8 | data[i * 2 + 1]).ToArray();
        }

        [Fact]
        public void RecalibrationDefaultsPassTheInputThrough()
        {
            // Full saturation on both axes, no deadband and no curvature, so both outputs equal
            // their index.
            AxisResponseCurve curve = Calculator(new CurveValues(0x30, CurveType.Linear, 1000, 1000, 0, 500, 0));

            Assert.Equal(Enumerable.Range(0, 2048), curve.GetResponseCurve(0, 2048, 0, 2048));
            Assert.Equal(Enumerable.Range(0, 1024), Table(curve.GetResponseCurveData(10, 500)));
        }

        [Fact]
        public void DeadbandGivesAFlatRunAroundTheCentre()
        {
            AxisResponseCurve curve = Calculator(new CurveValues(0x30, CurveType.Linear, 1000, 1000, 100, 0, 0));

            int[] values = curve.GetResponseCurve(0, 2048, 0, 2048);
            // A deadband of 100 is a tenth of 1024, about 102 entries on each side, giving a flat
            // run from 922 to 1126, which is 205 entries.
            Assert.All(values.Skip(1024 - 102).Take(205), v => Assert.Equal(1024, v));
            Assert.True(values[1024 - 103] < 1024 && values[1024 + 103] > 1024);

            // on the device the run is around the centre index, a tenth of each side of it.
            int[] table = Table(curve.GetResponseCurveData(10, 300));
            // The table is centred on 300: a tenth of the 300 entries below it is 30, and a tenth
            // of the 723 above it is 72, so entries 270 to 372 are flat.
            Assert.All(table.Skip(270).Take(103), v => Assert.Equal(300, v));
            Assert.True(table[269] < 300 && table[373] > 300);
            Assert.Equal(0, table[0]);
            Assert.Equal(1023, table[1023]);
        }

        [Fact]
        public void SaturationAndCurvatureShapeTheCurve()
        {
            int[] saturated = Calculator(new CurveValues(0x30, CurveType.Linear, 500, 1000, 0, 0, 0)).GetResponseCurve(0, 2048, 0, 2048);
            // X saturation 500 means full output comes 512 past the centre, at 1536. The lower
            // half stays at 0 up to index 512.
            Assert.Equal(2048, saturated[1536]);     // full output at half of each half
            Assert.All(saturated.Skip(1536), v => Assert.Equal(2048, v));
            Assert.All(saturated.Take(513), v => Assert.Equal(0, v));

            int[] limited = Calculator(new CurveValues(0x30, CurveType.Linear, 1000, 500, 0, 0, 0)).GetResponseCurve(0, 2048, 0, 2048);
            // Y saturation 500 keeps the output within 512 of the centre, so the curve runs from
            // 512 to 1536.
            Assert.Equal(512, limited[0]);
            Assert.Equal(1536, limited.Max());

            int[] curved = Calculator(new CurveValues(0x30, CurveType.Linear, 1000, 1000, 0, 0, 1000)).GetResponseCurve(0, 2048, 0, 2048);
            // At 1536 the input is half of the upper half, and 0.5 cubed times 1024 adds 128 to
            // the centre.
            Assert.Equal(1024 + 128, curved[1536]);  // a cubic: half the input gives an eighth
            Assert.Equal(0, curved[0]);
        }

        [Fact]
        public void BlockRoundTripsAndEveryValueCounts()
        {
            CurveValues values = new CurveValues(0x31, CurveType.Linear, 900, 800, 70, 1000, 250);
            byte[] block = values.Serialize();
            Assert.Equal(CurveValues.BlockSize, block.Length);
            Assert.Equal(new byte[] { 0x00, 0x31 }, block.Take(2));

            CurveValues read = new CurveValues();
            // Three leading bytes and offset 3 show that Deserialize reads from the given offset.
            read.Deserialize(new byte[] { 1, 2, 3 }.Concat(block).ToArray(), 3);
            Assert.True(read.EqualTo(values));
            Assert.Equal(block, read.Serialize());

            // Flipping the low bit of each byte in turn must change the deserialized values, so no
            // byte of the block goes unused by Deserialize and EqualTo.
            for (int i = 0; i < block.Length; i++)
            {
                byte[] changed = (byte[])block.Clone();
                changed[i] ^= 1;
                CurveValues other = new CurveValues();
                other.Deserialize(changed, 0);
                Assert.False(other.EqualTo(values));
                Assert.True(other.Clone().EqualTo(other));
            }
        }
    }
}
