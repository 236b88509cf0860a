/*
 * Holds an LED brightness percentage. It reads the value from byte 4 of a reply packet and writes
 * it into command packets whose third byte is 0x02.
 */
namespace ProFlightCombat.Rhino.Devices.Features
{
    public class LedBrightnessFeature : FeatureBase
    {

        private byte m_brightness;
        public byte Brightness
        {
            get
            {
                return m_brightness;
            }
            set
            {
                // Values above 100 are clamped, so 150 is stored as 100. The stored value
                // therefore always stays within 0 to 100.
                m_brightness = value > 100 ? (byte)100 : value;
            }
        }

        public override void ProcessCommand(RhinoDevice sender, byte[] data)
        {
            this.Brightness = data[4];
            FireChangedCommand(sender);
        }

        public override object GetValue()
        {
            return this.Brightness;
        }

        public override byte[] GetCommand(byte commandType, byte instructionType)
        {
            // Instruction 0x02, which RhinoDevice.AddControl sends, gives a three-byte packet with
            // no value. Any other instruction adds the brightness as a fourth byte.
            if (instructionType == 0x02)
            {
                return new byte[]{commandType, instructionType, 0x02};
            }
            else
            {
                return new byte[]{commandType, instructionType, 0x02, this.Brightness};
            }
        }
    }
}
