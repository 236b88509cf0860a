/*
 * Holds an RGB colour as three bytes. Rgb returns a new three-element array on each read and
 * assigns the channels in red, green, blue order.
 */
using System;

namespace ProFlightCombat.Rhino
{
    public class Colour
    {
        public byte Red { get; set; }

        public byte Green { get; set; }

        public byte Blue { get; set; }

        public byte[] Rgb
        {
            get
            {
                return new byte[] { Red, Green, Blue };
            }

            set
            {
                // An array that is not exactly three bytes long is rejected before any channel
                // changes.
                if (value.Length != 3)
                {
                    throw new System.ArgumentException("Rgb values out of range");
                }

                Red = value[0];
                Green = value[1];
                Blue = value[2];
            }
        }
    }
}
