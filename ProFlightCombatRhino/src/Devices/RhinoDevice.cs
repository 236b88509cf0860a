/*
 * Gathers the three interfaces of one USB device into one object: a HID control interface that has
 * feature reports, a HID report interface that has input values, and a bulk endpoint. Each Add
 * method fills its slot only while that slot is empty and only for a device with the vendor and
 * product ids given to the constructor. Each Remove method clears its slot when the link names
 * match, and both raise a change event. Control packets are routed by byte 1 either to a group-id
 * notification or to the feature stored under byte 3, and then forwarded as HidControlData. Input
 * values from the report reader are forwarded as HidReportData.
 */
using Zalvazo.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using ProFlightCombat.Rhino.Devices.Features;

namespace ProFlightCombat.Rhino.Devices
{
    public class RhinoDevice : IDisposable
    {
        public event EventHandler ControlChanged;
        public event EventHandler HidReportChanged;
        public event EventHandler BulkChanged;
        public event EventHandler GroupIdChanged;
        public event EventHandler<HidDataEventArgs> HidControlData;
        public event EventHandler<HidControlEventArgs> HidReportData;

        /// <summary>
        /// Keyed by the feature code carried in byte 3 of replies. AddControl iterates every entry,
        /// so this must be assigned before AddControl is called.
        /// </summary>
        public Dictionary<byte, FeatureBase> Features { get; set; }
        private ushort m_vid;
        private ushort m_pid;

        private HidDeviceReader m_hidControlReader;
        private HidDeviceReader m_hidReportReader;

        public GroupedDevice Control { get; private set; }
        public HidDevice HidReport { get; private set; }
        public Zalvazo.Devices.WinUSB.DataBulkEndpointDevice Bulk { get; private set; }
        /// <summary>
        /// Guid.Empty while no control interface is attached; otherwise the control device's group
        /// id.
        /// </summary>
        public Guid GroupId
        {
            get
            {
                if (this.Control == null)
                {
                    return Guid.Empty;
                }

                return Control.GroupId;
            }
        }


        /// <summary>
        /// True only when all three interfaces are attached. IsEmpty is true only when none of them
        /// is.
        /// </summary>
        public bool IsComplete
        {
            get { return Bulk != null && Control != null && HidReport != null; }
        }

        public bool IsEmpty
        {
            get { return Bulk == null && Control == null && HidReport == null; }
        }

        public RhinoDevice(ushort vid, ushort pid)
        {
            m_vid = vid;
            m_pid = pid;
        }

        /// <summary>
        /// Disposes both readers before the devices they read from, then nulls each reference, so a
        /// second call to Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_hidControlReader != null)
            {
                m_hidControlReader.Dispose();
                m_hidControlReader = null;
            }

            if (m_hidReportReader != null)
            {
                m_hidReportReader.Dispose();
                m_hidReportReader = null;
            }

            if (Control != null)
            {
                Control.Dispose();
                Control = null;
            }

            if (HidReport != null)
            {
                HidReport.Dispose();
                HidReport = null;
            }

            if (Bulk != null)
            {
                Bulk.Dispose();
                Bulk = null;
            }
        }

        /// <summary>
        /// Returns false if a control is already held, if the vendor or product id differs, or if
        /// the device has no feature reports.
        /// </summary>
        public bool AddControl(HidDevice device)
        {
            if (this.Control != null)
            {
                return false;
            }

            if (IsMyTypeOfDevice(device) == false)
            {
                return false;
            }

            if (device.Capabilities.FeatureReportByteLength == 0)
            {
                return false;
            }

            // Packets from this reader arrive at Event_HidControlReader_HidDataReceived, which
            // dispatches them by packet type.
            m_hidControlReader = new HidDeviceReader(device.LinkName);
            m_hidControlReader.HidDataReceived += Event_HidControlReader_HidDataReceived;
            m_hidControlReader.StartReadThread();
            m_hidControlReader.AntiJitterActivated = false;

            Control = new GroupedDevice(device.LinkName);
            // Sends each feature's request (command 0x09, instruction 0x02) as a feature report,
            // for example {0x09, 0x02, 0x02} for brightness. Incoming packets with 0x09 in byte 1
            // are routed back to the features by ProcessGroupCommands.
            foreach(KeyValuePair<byte, FeatureBase> kvp in this.Features)
            {
                Control.SetFeature(kvp.Value.GetCommand(0x09, 0x02));
            }
            
            FireControlChanged();

            return true;
        }

        /// <summary>
        /// Unlike AddControl, this keeps the given device object itself instead of opening a new
        /// GroupedDevice on its link name.
        /// </summary>
        public bool AddHidReport(HidDevice device)
        {

            if (this.HidReport != null)
            {
                return false;
            }

            if (IsMyTypeOfDevice(device) == false)
            {
                return false;
            }

            if (device.Capabilities.NumberInputValueCaps == 0)
            {
                return false;
            }

            m_hidReportReader = new HidDeviceReader(device.LinkName);
            m_hidReportReader.ValueChanged += Event_HidReportReader_ValueChanged;
            m_hidReportReader.StartReadThread();
            m_hidReportReader.AntiJitterActivated = false;

            HidReport = device;
            FireHidReportChanged();

            return true;
        }

        /// <summary>
        /// The bulk endpoint is only stored; no reader is attached to it.
        /// </summary>
        public bool AddBulk(Zalvazo.Devices.WinUSB.DataBulkEndpointDevice device)
        {
            if (Bulk != null)
            {
                return false;
            }

            if (IsMyTypeOfDevice(device) == false)
            {
                return false;
            }

            Bulk = device;
            FireBulkChanged();
            return true;
        }

        /// <summary>
        /// Stops and disposes the reader before the device. Returns false when nothing is attached
        /// or when the link names differ, compared case-insensitively with the invariant culture.
        /// RemoveHidReport and RemoveBulk use the same matching rule.
        /// </summary>
        public bool RemoveControl(Device device)
        {
            if (this.Control == null)
            {
                return false;
            }

            if (string.Compare(device.LinkName, this.Control.LinkName, true, CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }

            m_hidControlReader.StopReadThread();
            m_hidControlReader.Dispose();
            m_hidControlReader = null;

            Control.Dispose();
            Control = null;
            FireControlChanged();
            return true;
        }

        public bool RemoveHidReport(Device device)
        {
            if (this.HidReport == null)
            {
                return false;
            }

            if (string.Compare(device.LinkName, this.HidReport.LinkName, true, CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }

            m_hidReportReader.StopReadThread();
            m_hidReportReader.Dispose();
            m_hidReportReader = null;

            HidReport.Dispose();
            HidReport = null;
            FireHidReportChanged();
            return true;
        }

        public bool RemoveBulk(Device device)
        {
            if (Bulk == null)
            {
                return false;
            }

            if (string.Compare(device.LinkName, Bulk.LinkName, true, CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }

            this.Bulk.Dispose();
            this.Bulk = null;
            FireBulkChanged();

            return true;
        }

        /// <summary>
        /// Sends the save packet over the control interface. Does nothing when no control is
        /// attached.
        /// </summary>
        public void SendSaveToDevice(Guid groupId)
        {

            if (this.Control != null)
            {
                Control.SetFeature(Zalvazo.Devices.FeatureIds.SaveToEepromPacket());
            }
        }

        /// <summary>
        /// A null device never matches. Both the vendor id and the product id must equal the values
        /// given to the constructor.
        /// </summary>
        private bool IsMyTypeOfDevice(Device device)
        {
            if (device == null){
                return false;
            }

            if(m_vid != device.Vid){
                return false;
            }

            if (m_pid != device.Pid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Byte 2 must be 0x01 or 0x02 and byte 3 must be 0x02 or 0x03. For example, a packet {x,
        /// 0x09, 0x01, 0x02, 75} goes to Features[0x02]; if a LedBrightnessFeature is stored there,
        /// it stores 75.
        /// </summary>
        private void ProcessGroupCommands(byte[] data)
        {
            byte commandReply = data[2];
            if (commandReply != 0x01 && commandReply != 0x02)
            {
                return;
            }

            if (!IsSupportedCommand(data[3]))
            {
                return;
            }
            this.Features[data[3]].ProcessCommand(this, data);

                    
        }

        private bool IsSupportedCommand(byte commandByte)
        {
            return commandByte == 0x02 || commandByte == 0x03;
        }

        private void FireControlChanged()
        {
            if (ControlChanged != null)
            {
                ControlChanged(this, null);
            }
        }

        private void FireHidReportChanged()
        {
            if (HidReportChanged != null)
            {
                HidReportChanged(this, null);
            }
        }

        private void FireBulkChanged()
        {
            if (BulkChanged != null)
            {
                BulkChanged(this, null);
            }
        }

        private void FireGroupIdChanged()
        {
            if (GroupIdChanged != null)
            {
                GroupIdChanged(this, null);
            }
        }

        private void FireHidControlData(HidDataEventArgs args)
        {
            if (HidControlData != null)
            {
                HidControlData(this, args);
            }
        }

        private void FireHidReportData(HidControlEventArgs args)
        {
            if (HidReportData != null)
            {
                HidReportData(this, args);
            }
        }

        /// <summary>
        /// Byte 1 selects the handling: 0x08 raises GroupIdChanged and 0x09 goes to the features.
        /// Every packet, whatever its type, is then forwarded through HidControlData.
        /// </summary>
        private void Event_HidControlReader_HidDataReceived(object sender, HidDataEventArgs e)
        {
            byte[] inputData = e.Data;
            switch (inputData[1])
            {
                case 0x08:
                    FireGroupIdChanged();
                    break;
                case 0x09:
                    ProcessGroupCommands(inputData);
                    break;
            }

            FireHidControlData(e);
        }

        private void Event_HidReportReader_ValueChanged(object sender, HidControlEventArgs e)
        {
            FireHidReportData(e);
        }
    }
}
