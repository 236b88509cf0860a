using System.Linq;
using Zalvazo.Helpers;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;

namespace ProFlightCombat.Rhino
{
    /// <summary>
    /// One axis's curve block as the device keeps it (see AxisCurveManager.ProcessNewHidData), 22
    /// bytes: hid id, max axis, curve, curvature, saturation X, saturation Y, deadband X, deadband Y,
    /// centre X and centre Y as 16-bit big-endian values, then reverse X and reverse Y, a byte each.
    /// Curvature, saturation and deadband are stored in thousandths (1000 is the whole range); the
    /// centre is a raw axis value. The editor changes the curve values; the rest of the block goes
    /// back to the device as it came.
    /// </summary>
    public class CurveValues
    {
        public const int BlockSize = 22;

        // the values of the block that the editor does not change.
        ushort m_maxAxis;
        ushort m_deadbandY;
        ushort m_centerY;
        byte m_reverseX;
        byte m_reverseY;

        public CurveValues()
        {
        }

        /// <summary>
        /// The five ints, in order: saturation X, saturation Y, deadband, centre index, curvature.
        /// (Linear, 1000, 1000, 0, 500, 0) is the pass-through curve: full saturation, no deadband.
        /// </summary>
        public CurveValues(uint hidId, CurveType curve, int xSaturation, int ySaturation, int deadband, int centerIndex, int curvature)
        {
            HidId = hidId;
            Curve = curve;
            XSaturation = xSaturation;
            YSaturation = ySaturation;
            Deadband = deadband;
            CenterIndex = centerIndex;
            Curvature = curvature;
        }

        public uint HidId { get; set; }

        public CurveType Curve { get; set; }

        public int Curvature { get; set; }

        public int XSaturation { get; set; }

        public int YSaturation { get; set; }

        public int Deadband { get; set; }

        /// <summary>
        /// The raw axis value at the centre of the curve (the deadband sits around it).
        /// </summary>
        public int CenterIndex { get; set; }

        public double CurvatureForCalculator
        {
            get { return Curvature / 1000.0; }
        }

        public double DeadbandForCalculator
        {
            get { return Deadband / 1000.0; }
        }

        public double XSaturationForCalculator
        {
            get { return XSaturation / 1000.0; }
        }

        public double YSaturationForCalculator
        {
            get { return YSaturation / 1000.0; }
        }

        public static void CopyCurveValues(CurveValues from, CurveValues to)
        {
            to.Deserialize(from.Serialize(), 0);
        }

        public void CopyCurveValues(CurveValues from)
        {
            CopyCurveValues(from, this);
        }

        public CurveValues Clone()
        {
            CurveValues clone = new CurveValues();
            clone.CopyCurveValues(this);
            return clone;
        }

        /// <summary>
        /// True when every value of the block is the same.
        /// </summary>
        public bool EqualTo(CurveValues other)
        {
            return other != null && Serialize().SequenceEqual(other.Serialize());
        }

        public byte[] Serialize()
        {
            ushort[] words = { (ushort)HidId, m_maxAxis, (ushort)Curve, (ushort)Curvature, (ushort)XSaturation, (ushort)YSaturation,
                               (ushort)Deadband, m_deadbandY, (ushort)CenterIndex, m_centerY };
            byte[] data = new byte[BlockSize];
            for (int i = 0; i < words.Length; i++)
            {
                GeneralHelpers.ToBigEndianByteArray(words[i]).CopyTo(data, i * 2);
            }

            data[20] = m_reverseX;
            data[21] = m_reverseY;
            return data;
        }

        public void Deserialize(byte[] data, int offset)
        {
            ushort[] words = new ushort[10];
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = (ushort)((data[offset + i * 2] << 8) | data[offset + i * 2 + 1]);
            }

            HidId = words[0];
            m_maxAxis = words[1];
            Curve = (CurveType)words[2];
            Curvature = words[3];
            XSaturation = words[4];
            YSaturation = words[5];
            Deadband = words[6];
            m_deadbandY = words[7];
            CenterIndex = words[8];
            m_centerY = words[9];
            m_reverseX = data[offset + 20];
            m_reverseY = data[offset + 21];
        }
    }
}
