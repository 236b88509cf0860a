// Stand-in for the outside helper library (Zalvazo.Helpers): the thread helper and the byte-order
// helper that the project calls.
using System;
using System.Threading;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// Runs a method on the thread that made the helper, through the SynchronizationContext it
    /// captured then, and waits for it; where there was none, or on that thread, it runs at once.
    /// </summary>
    public class Threading
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current;

        public void MakeThreadSafe(Action method)
        {
            MakeThreadSafe(args => method());
        }

        public void MakeThreadSafe(Action<object[]> method, params object[] args)
        {
            if (m_context == null || m_context == SynchronizationContext.Current)
            {
                method(args);
            }
            else
            {
                m_context.Send(state => method(args), null);
            }
        }
    }

    public static class GeneralHelpers
    {
        public static byte[] ToBigEndianByteArray(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
