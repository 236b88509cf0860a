/*
 * Carries the CurveValues decoded from one axis data report to AxisDataReceived subscribers.
 */
using System;

namespace ProFlightCombat.Rhino
{
    public class AxisDataReceivedEventArgs : EventArgs
    {
         public AxisDataReceivedEventArgs(CurveValues value)
        {
            this.Values = value;
        }

         public CurveValues Values { get; private set; }
    }
}
