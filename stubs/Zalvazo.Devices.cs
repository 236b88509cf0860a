// Stand-in for the outside device library (Zalvazo.Devices) and for the device itself, which is
// not rebuilt here. Interfaces are made as the library's enumeration would hand them over (link
// name, vid, pid, capabilities) and are present once attached. The control interface keeps every
// feature report sent to it, keeps what a set or store command gives it, and answers a request with
// what it keeps, as an input report to the readers of its link name. Everything happens at once on
// the caller's thread: there is no read thread and no USB.
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvazo.Devices
{
    public class HidCapabilities
    {
        public HidCapabilities(int featureReportByteLength, int numberInputValueCaps)
        {
            FeatureReportByteLength = featureReportByteLength;
            NumberInputValueCaps = numberInputValueCaps;
        }

        public int FeatureReportByteLength { get; private set; }

        public int NumberInputValueCaps { get; private set; }
    }

    /// <summary>
    /// One USB interface. Attach and Detach stand for plugging it in and out; link names are
    /// matched ignoring case.
    /// </summary>
    public abstract class Device : IDisposable
    {
        private static readonly Dictionary<string, Device> s_attached = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);

        protected Device(string linkName, ushort vid, ushort pid)
        {
            LinkName = linkName;
            Vid = vid;
            Pid = pid;
        }

        public string LinkName { get; private set; }

        public ushort Vid { get; private set; }

        public ushort Pid { get; private set; }

        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// True while this interface is plugged in, disposed or not.
        /// </summary>
        protected bool IsAttached
        {
            get
            {
                lock (s_attached)
                {
                    Device attached;
                    return s_attached.TryGetValue(LinkName, out attached) && attached == this;
                }
            }
        }

        public void Attach()
        {
            lock (s_attached)
            {
                s_attached[LinkName] = this;
            }
        }

        public void Detach()
        {
            lock (s_attached)
            {
                if (IsAttached)
                {
                    s_attached.Remove(LinkName);
                }
            }
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Opens the interface attached at the link name, as the library opens a device path.
        /// </summary>
        internal static T Open<T>(string linkName) where T : Device
        {
            lock (s_attached)
            {
                Device attached;
                if (!s_attached.TryGetValue(linkName, out attached) || !(attached is T))
                {
                    throw new IOException("No interface is attached at " + linkName);
                }

                return (T)attached;
            }
        }
    }

    public class HidDevice : Device
    {
        // Request and set-or-store commands: byte 0 the report id, byte 1 the instruction, then the
        // key of the value (a one-byte feature id for the LED commands, 0x09; a two-byte hid id
        // otherwise), then the value.
        private const byte LedCommandId = 0x09;
        private const byte SetCommand = 0x01;
        private const byte RequestCommand = 0x02;

        private readonly Dictionary<string, byte[]> m_kept = new Dictionary<string, byte[]>();
        private readonly List<HidDeviceReader> m_readers = new List<HidDeviceReader>();

        public HidDevice(string linkName, ushort vid, ushort pid, HidCapabilities capabilities)
            : base(linkName, vid, pid)
        {
            Capabilities = capabilities;
            GroupId = Guid.NewGuid();
            FeatureReports = new List<byte[]>();
        }

        public HidCapabilities Capabilities { get; private set; }

        internal Guid GroupId { get; private set; }

        /// <summary>
        /// Every feature report sent to this interface, oldest first.
        /// </summary>
        public List<byte[]> FeatureReports { get; private set; }

        /// <summary>
        /// Keeps what a set or store command carries, as the starting state of the device; other
        /// commands are ignored.
        /// </summary>
        public void Keep(byte[] command)
        {
            int headerLength = HeaderLength(command);
            if (command.Length > headerLength && command[1] == SetCommand)
            {
                byte[] value = new byte[command.Length - headerLength];
                Array.Copy(command, headerLength, value, 0, value.Length);
                lock (m_kept)
                {
                    m_kept[Key(command)] = value;
                }
            }
        }

        /// <summary>
        /// The axis with this usage id moved: its readers get the value.
        /// </summary>
        public void ReportValue(uint usageId, int value)
        {
            foreach (HidDeviceReader reader in Readers())
            {
                reader.OnValueChanged(new HidControlEventArgs(usageId, value));
            }
        }

        internal int ReceiveFeature(byte[] report)
        {
            if (!IsAttached)
            {
                return -1;
            }

            lock (FeatureReports)
            {
                FeatureReports.Add((byte[])report.Clone());
            }

            int headerLength = HeaderLength(report);
            if (report.Length >= headerLength && report[1] == RequestCommand)
            {
                byte[] value;
                lock (m_kept)
                {
                    m_kept.TryGetValue(Key(report), out value);
                }

                if (value != null)
                {
                    // The input report: its report id, the request's header, the kept value.
                    byte[] answer = new byte[1 + headerLength + value.Length];
                    Array.Copy(report, 0, answer, 1, headerLength);
                    Array.Copy(value, 0, answer, 1 + headerLength, value.Length);
                    foreach (HidDeviceReader reader in Readers())
                    {
                        reader.OnHidDataReceived(new HidDataEventArgs(answer));
                    }
                }
            }
            else
            {
                Keep(report);
            }

            return 0;
        }

        internal void AddReader(HidDeviceReader reader)
        {
            lock (m_readers)
            {
                if (!m_readers.Contains(reader))
                {
                    m_readers.Add(reader);
                }
            }
        }

        internal void RemoveReader(HidDeviceReader reader)
        {
            lock (m_readers)
            {
                m_readers.Remove(reader);
            }
        }

        private HidDeviceReader[] Readers()
        {
            lock (m_readers)
            {
                return m_readers.ToArray();
            }
        }

        private static int HeaderLength(byte[] command)
        {
            return command.Length > 0 && command[0] == LedCommandId ? 3 : 4;
        }

        private static string Key(byte[] command)
        {
            int headerLength = HeaderLength(command);
            return command[0] + ":" + BitConverter.ToString(command, 2, headerLength - 2);
        }
    }

    /// <summary>
    /// The control interface of a device group, opened by its link name, for feature reports.
    /// </summary>
    public class GroupedDevice : Device
    {
        private readonly HidDevice m_interface;

        public GroupedDevice(string linkName)
            : this(Open<HidDevice>(linkName))
        {
        }

        private GroupedDevice(HidDevice hidInterface)
            : base(hidInterface.LinkName, hidInterface.Vid, hidInterface.Pid)
        {
            m_interface = hidInterface;
        }

        public HidCapabilities Capabilities
        {
            get { return m_interface.Capabilities; }
        }

        public Guid GroupId
        {
            get { return m_interface.GroupId; }
        }

        /// <summary>
        /// Returns 0 when the interface took the report.
        /// </summary>
        public int SetFeature(byte[] report)
        {
            if (IsDisposed)
            {
                return -1;
            }

            return m_interface.ReceiveFeature(report);
        }
    }

    /// <summary>
    /// Reads the input reports of the interface opened by its link name, while started.
    /// </summary>
    public class HidDeviceReader : IDisposable
    {
        private readonly HidDevice m_interface;

        public HidDeviceReader(string linkName)
        {
            m_interface = Device.Open<HidDevice>(linkName);
        }

        public event EventHandler<HidDataEventArgs> HidDataReceived;
        public event EventHandler<HidControlEventArgs> ValueChanged;

        public bool AntiJitterActivated { get; set; }

        public void StartReadThread()
        {
            m_interface.AddReader(this);
        }

        public void StopReadThread()
        {
            m_interface.RemoveReader(this);
        }

        public void Dispose()
        {
            StopReadThread();
        }

        internal void OnHidDataReceived(HidDataEventArgs e)
        {
            EventHandler<HidDataEventArgs> handler = HidDataReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnValueChanged(HidControlEventArgs e)
        {
            EventHandler<HidControlEventArgs> handler = ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class HidDataEventArgs : EventArgs
    {
        public HidDataEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public class HidControlEventArgs : EventArgs
    {
        public HidControlEventArgs(uint id, int value)
        {
            Id = id;
            Value = value;
        }

        /// <summary>
        /// The HID usage id of the control.
        /// </summary>
        public uint Id { get; private set; }

        public int Value { get; private set; }
    }

    public static class FeatureIds
    {
        public static byte[] SaveToEepromPacket()
        {
            return new byte[] { 0x0A, 0x01 };
        }
    }
}

namespace Zalvazo.Devices.BulkDevice
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double percent)
        {
            Percent = percent;
        }

        /// <summary>
        /// The part sent so far, a fraction from 0 to 1.
        /// </summary>
        public double Percent { get; private set; }
    }
}

namespace Zalvazo.Devices.WinUSB
{
    using Zalvazo.Devices.BulkDevice;

    /// <summary>
    /// A bulk endpoint: an upload reports its start, its progress packet by packet and its finish,
    /// and the endpoint keeps the data. An upload to an endpoint that is disposed or detached fails.
    /// </summary>
    public class DataBulkEndpointDevice : Device
    {
        private const int PacketSize = 512;

        public DataBulkEndpointDevice(string linkName, ushort vid, ushort pid)
            : base(linkName, vid, pid)
        {
        }

        public event EventHandler UploadStarted;
        public event EventHandler<ProgressEventArgs> UploadProgressUpdated;
        public event EventHandler<ErrorEventArgs> UploadFailed;
        public event EventHandler UploadFinished;

        /// <summary>
        /// The data of the last upload that finished.
        /// </summary>
        public byte[] UploadedData { get; private set; }

        public void UploadData(byte[] data)
        {
            if (IsDisposed || !IsAttached)
            {
                if (UploadFailed != null)
                {
                    UploadFailed(this, new ErrorEventArgs(new IOException("The bulk endpoint " + LinkName + " is not present.")));
                }

                return;
            }

            if (UploadStarted != null)
            {
                UploadStarted(this, EventArgs.Empty);
            }

            for (int sent = 0; sent < data.Length; )
            {
                sent = Math.Min(sent + PacketSize, data.Length);
                if (UploadProgressUpdated != null)
                {
                    UploadProgressUpdated(this, new ProgressEventArgs((double)sent / data.Length));
                }
            }

            UploadedData = (byte[])data.Clone();
            if (UploadFinished != null)
            {
                UploadFinished(this, EventArgs.Empty);
            }
        }
    }
}
