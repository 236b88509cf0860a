/*
 * Defines the contract every device feature follows: parse an incoming reply packet, expose the
 * current value, and build an outgoing command packet. FeatureBase adds a change callback that
 * subclasses raise after they update their state.
 */
using System;

namespace ProFlightCombat.Rhino.Devices.Features
{
    public interface IFeature
    {
        void ProcessCommand(RhinoDevice sender, byte[] data);
        object GetValue();
        byte[] GetCommand(byte commandType, byte instructionType);
    }    
    public abstract class FeatureBase : IFeature
    {
        public EventHandler FeatureVariableChanged { get; set; }

        public abstract void ProcessCommand(RhinoDevice sender, byte[] data);

        public abstract object GetValue();

        public abstract byte[] GetCommand(byte commandType, byte instructionType);

        /// <summary>
        /// Calls FeatureVariableChanged with the device as sender and null event args, or does
        /// nothing when no handler is assigned.
        /// </summary>
        protected virtual void FireChangedCommand(RhinoDevice sender)
        {
            if (FeatureVariableChanged != null)
            {
                FeatureVariableChanged(sender, null);
            }
        }

        protected FeatureBase()
        {
        }
    }
}
