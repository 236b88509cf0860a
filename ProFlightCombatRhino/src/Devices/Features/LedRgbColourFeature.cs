/*
 * Holds an LED colour. It reads red, green and blue from bytes 4 to 6 of a reply packet and writes
 * them into command packets whose third byte is 0x03.
 */
namespace ProFlightCombat.Rhino.Devices.Features
{   
    public class LedRgbColourFeature : FeatureBase
    {
        public LedRgbColourFeature()
        {
            m_colour = new Colour();
        }
         
        private Colour m_colour;
        public Colour ColourValue
        {
            get { return m_colour; }
            set { m_colour = value; }
        }

        public override void ProcessCommand(RhinoDevice sender, byte[] data)
        {
            // Sets Rgb on the existing Colour object instead of replacing it, so any reference to
            // ColourValue held elsewhere sees the new bytes.
            this.ColourValue.Rgb = new byte[]{data[4], data[5], data[6]};
            FireChangedCommand(sender);
        }

        public override object GetValue()
        {
            return this.ColourValue.Rgb;
        }

        public override byte[] GetCommand(byte commandType, byte instructionType)
        {
            // Instruction 0x02 gives a three-byte request with no colour data. Other instructions
            // add the Red, Green and Blue components.
            if (instructionType == 0x02)
            {
                return new byte[]{commandType, instructionType, 0x03};
            }
            else
            {
                return new byte[]{commandType, instructionType, 0x03, this.ColourValue.Red, this.ColourValue.Green, this.ColourValue.Blue};
            }
        }
    }

}
