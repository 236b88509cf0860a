/*
 * Reads and writes axis response-curve settings on a device through feature reports and a bulk
 * endpoint. Setting Device moves the HidControlData subscription to the new device. Each incoming
 * report is passed through the threading helper, and a report whose second byte is the axis data
 * store id is deserialized into CurveValues and raised as AxisDataReceived. An upload sends a
 * table-update feature packet and then pushes the computed curve table over the bulk endpoint.
 * When the bulk transfer finishes, a finished command and then a store command carrying the
 * serialized values are sent. m_updatingAxis and m_updatingValues carry the axis from the start of
 * the upload to that point.
 */
using System;
using Zalvazo.Devices;
using Zalvazo.Helpers;
using Zalvazo.Devices.WinUSB;
using Zalvazo.Devices.BulkDevice;
using ProFlightCombat.Rhino.Devices;
using Zalvazo.WPF_ControlLib;

namespace ProFlightCombat.Rhino
{
    public class AxisCurveManager
    {
        // the HID usage ids of the axes, as the axis reports carry them.
        public enum eAxis
        {
            Axis_X = 0x30
        }

        // public properties
        public RhinoDevice Device
        {
            get { return m_device; }
            // The old device is detached before it is replaced, so reports from a device that is
            // no longer assigned stop reaching this manager. Assigning null only detaches.
            set
            {
                if (m_device != null)
                {
                    m_device.HidControlData -= this.Event_ControlReader_HidDataReceived;
                }
                m_device = value;
                if (m_device != null)
                {
                    m_device.HidControlData += this.Event_ControlReader_HidDataReceived;
                }
            }
        }

        // public AxisDataReceived event
        public event EventHandler<AxisDataReceivedEventArgs> AxisDataReceived;
        
        // public upload events
        public event EventHandler UploadStarted;
        public event EventHandler<ProgressEventArgs> UploadProgressUpdated;
        public event EventHandler<System.IO.ErrorEventArgs> UploadFailed;
        public event EventHandler UploadFinished;

        // public constructors
        public AxisCurveManager()
        {
            // nothing.
        }
        
        /// <summary>
        /// The assignment goes through the Device property so that the report handler is attached
        /// at construction.
        /// </summary>
        public AxisCurveManager(RhinoDevice device)
        {
            Device = device;
        }

        // public methods
        public void UploadAxisResponseCurve(uint hidId, int bitCount, CurveValues values)
        {
            // A fresh calculator is built for each upload from the values' calculator-scaled
            // fields. It does not depend on any cached calculator elsewhere.
            AxisResponseCurve curve = new AxisResponseCurve();
            curve.Curve = values.Curve;
            curve.Curvature = values.CurvatureForCalculator;
            curve.DeadBand = values.DeadbandForCalculator;
            curve.SaturationX = values.XSaturationForCalculator;
            curve.SaturationY = values.YSaturationForCalculator;

            // The table bytes depend on both the axis bit count and the values' CenterIndex, so
            // both must match the target axis.
            byte[] data = curve.GetResponseCurveData(bitCount, values.CenterIndex);
            // The device is told which axis's table is about to arrive. Bulk upload starts only
            // when SetFeature returns 0; otherwise the upload fails.
            int result = m_device.Control.SetFeature(BuildSetFeaturePacket(AxisCurveManager.AxisDataStoreId, AxisCurveManager.AxisResponseTableUpdate, (ushort)hidId));
            if (result == 0)
            {
                // add relevant events
                AddUploadEvents(m_device.Bulk);

                // These are recorded before UploadData starts, because Event_Bulk_UploadFinished
                // reads them to address the finish and store commands. The bulk handlers were
                // attached just above so that no upload event is missed.
                m_updatingAxis = hidId;
                m_updatingValues = values;
                m_device.Bulk.UploadData(data);
            }
            else
            {
                // A refused request is reported through the same UploadFailed event as a bulk
                // failure. No bulk handlers were attached on this path, so none need removing.
                m_threadHelper.MakeThreadSafe(this.FireUploadFailedEvent, new System.IO.ErrorEventArgs(new System.IO.IOException("The device refused the table update for axis " + hidId + " (status " + result + ").")));
            }
        }

        /// <summary>
        /// Nothing is returned here; the reply arrives later as AxisDataReceived through
        /// ProcessNewHidData.
        /// </summary>
        public void GetAxisCurveValues(uint hidId)
        {
            SendReceiveAxisDataStore(hidId);
        }

        // private methods

        // private feature packet helpers
        byte[] BuildSetFeaturePacket(byte id, byte command, ushort hidId, byte[] commandData)
        {
            // The packet is sized to the device's feature report length, and unused bytes stay
            // zero. Byte 0 is the report id, byte 1 the command, the big-endian hidId bytes start
            // at byte 2, and any payload starts at TransmitDataHeaderSize (4).
            byte[] packet = new byte[m_device.Control.Capabilities.FeatureReportByteLength];

            packet[0] = id;
            packet[1] = command;

            byte[] data = GeneralHelpers.ToBigEndianByteArray(hidId);
            Array.Copy(data, 0, packet, 2, data.Length);
            if (commandData != null)
            {
                Array.Copy(commandData, 0, packet, TransmitDataHeaderSize, commandData.Length);
            }

            return packet;
        }

        /// <summary>
        /// This overload is for commands that carry only the header: id, command and axis.
        /// </summary>
        byte[] BuildSetFeaturePacket(byte id, byte command, ushort hidId)
        {
            return this.BuildSetFeaturePacket(id, command, hidId, null);
        }

        // private event handlers
        void AddUploadEvents(DataBulkEndpointDevice bulk)
        {
            // Handlers are attached for each upload and removed when it finishes or fails. Because
            // of this, every upload's events are handled once by this manager.
            bulk.UploadStarted += new EventHandler(this.Event_Bulk_UploadStarted);
            bulk.UploadProgressUpdated += new EventHandler<ProgressEventArgs>(this.Event_Bulk_UploadProgressUpdated);
            bulk.UploadFailed += new EventHandler<System.IO.ErrorEventArgs>(this.Event_Bulk_UploadFailed);
            bulk.UploadFinished += new EventHandler(this.Event_Bulk_UploadFinished);
        }

        void RemoveUploadEvents(DataBulkEndpointDevice bulk)
        {
            bulk.UploadStarted -= this.Event_Bulk_UploadStarted;
            bulk.UploadProgressUpdated -= this.Event_Bulk_UploadProgressUpdated;
            bulk.UploadFailed -= this.Event_Bulk_UploadFailed;
            bulk.UploadFinished -= this.Event_Bulk_UploadFinished;
        }

        void FireUploadStartedEvent()
        {
            if (UploadStarted != null)
            {
                UploadStarted(this, null);
            }
        }

        /// <summary>
        /// The object[] form fits MakeThreadSafe's argument passing; the event args travel as the
        /// first element.
        /// </summary>
        void FireUploadFailedEvent(object[] args)
        {
            System.IO.ErrorEventArgs e = args[0] as System.IO.ErrorEventArgs;
            if (UploadFailed != null)
            {
                UploadFailed(this, e);
            }
        }

        void FireUploadProgressUpdatedEvent(object[] args)
        {
            ProgressEventArgs e = args[0] as ProgressEventArgs;
            if (UploadProgressUpdated != null)
            {
                UploadProgressUpdated(this, e);
            }
        }

        void FireUploadFinishedEvent()
        {
            if (UploadFinished != null)
            {
                UploadFinished(this, null);
            }
        }

        // private helper functions.
        void SendReceiveAxisDataStore(uint hidId)
        {
            // With no device, or an incomplete one, the request is dropped silently and no
            // AxisDataReceived follows.
            if (m_device == null)
            {
                return;
            }

            if (m_device.IsComplete == false)
            {
                // no responses will be returned if the device is not complete.
                return;
            }

            // This only sends the retrieve command; the device's answer comes back through
            // HidControlData.
            m_device.Control.SetFeature(BuildSetFeaturePacket(AxisCurveManager.AxisDataStoreId, AxisCurveManager.RetrieveDataCommand, (ushort)hidId));
        }

        void ProcessNewHidData(object[] args)
        {
            /* 
             * Feature data from device is of the format 
             * =========================================
             * [STRUCT SIZE 
             * |ZERO 
             * |AXIS BLOCK ID]
             * [ AXIS CURVE DATA 
             *      (4 bytes = 32 bit,hid-Id 
             *      (2 byte = 16 bit), max-Axis 
             *      (2 bytes = 16 bits),
             *      curve 
             *      (2 bytes= 16 bits), 
             *      curvature 
             *      (2 bytes = 16 bits), 
             *      saturationX 
             *      (2 bytes = 16 bits), 
             *      saturationY 
             *      (2 bytes = 16 bits), 
             *      deadbandX 
             *      (2 bytes = 16 bits), 
             *      deadbandY 
             *      (2 bytes = 16 bits), 
             *      centreXCoOrd 
             *      (2 bytes = 16 bits), 
             *      centreYCoOrd 
             *      (2 bytes = 16 bits), 
             *      reverseX 
             *      (1 byte = 8 bit), 
             *      reverseY 
             *      (1 byte = 8 bit))]
             *       ]
             */
            HidDataEventArgs e = args[0] as HidDataEventArgs;

            // Only reports whose byte 1 equals the axis data store id are decoded; all other
            // reports are ignored.
            if (e.Data[1] == AxisCurveManager.AxisDataStoreId)
            {
                CurveValues curveValues = new CurveValues();
                // The curve fields are read starting after the 5-byte receive header.
                curveValues.Deserialize(e.Data, ReceiveDataHeaderSize);
            
                if (AxisDataReceived != null)
                {
                    AxisDataReceived(this, new AxisDataReceivedEventArgs(curveValues));
                }
            }
        }

        // event handlers
        void Event_ControlReader_HidDataReceived(object sender, HidDataEventArgs e)
        {
            // The device raises this event from its own reader, so processing and the
            // AxisDataReceived event are routed through the thread helper.
            m_threadHelper.MakeThreadSafe(this.ProcessNewHidData, e);
        }

        void Event_Bulk_UploadStarted(object sender, EventArgs e)
        {
            m_threadHelper.MakeThreadSafe(this.FireUploadStartedEvent);
        }

        void Event_Bulk_UploadProgressUpdated(object sender, ProgressEventArgs e)
        {
            m_threadHelper.MakeThreadSafe(this.FireUploadProgressUpdatedEvent, e);
        }

        void Event_Bulk_UploadFinished(object sender, EventArgs e)
        {
            // Handlers are detached first. After that, the finished command precedes the store
            // command that carries the serialized values as payload.
            RemoveUploadEvents(m_device.Bulk);
            // let the device know we have finished uploading the axis curves
            m_device.Control.SetFeature(BuildSetFeaturePacket(AxisCurveManager.AxisDataStoreId, AxisCurveManager.AxisResponseTableUpdateFinished, (ushort)m_updatingAxis));

            // send the async store call
            byte[] data = m_updatingValues.Serialize();
            m_device.Control.SetFeature(BuildSetFeaturePacket(AxisCurveManager.AxisDataStoreId, AxisCurveManager.StoreDataCommand, (ushort)m_updatingAxis, data));
            
            // Listeners hear of completion only after both feature commands have been sent.
            m_threadHelper.MakeThreadSafe(this.FireUploadFinishedEvent);
        }

        void Event_Bulk_UploadFailed(object sender, System.IO.ErrorEventArgs e)
        {
            // On failure only the handlers are removed; neither the finished command nor the store
            // command is sent.
            RemoveUploadEvents(m_device.Bulk);
            m_threadHelper.MakeThreadSafe(this.FireUploadFailedEvent, e);
        }

        // Fields

        private const int TransmitDataHeaderSize = 4;
        /// <summary>
        /// Received reports have a 5-byte header before the curve data; sent packets use a 4-byte
        /// header.
        /// </summary>
        private const int ReceiveDataHeaderSize = 5;

        // feature report ids
        private const byte AxisDataStoreId= 0x0B;

        // feature commands
        const byte StoreDataCommand = 0x01;
        /// <summary>
        /// Command codes go in byte 1 of a packet addressed to AxisDataStoreId.
        /// </summary>
        const byte RetrieveDataCommand = 0x02;
        const byte AxisResponseTableUpdate = 0x03;
        const byte AxisResponseTableUpdateFinished = 0x04;

        RhinoDevice m_device;                   // the rhino device providing us with our functionality.

        /// <summary>
        /// These hold meaningful values only between a successful SetFeature in
        /// UploadAxisResponseCurve and the bulk finish.
        /// </summary>
        uint m_updatingAxis = 0;                // id of the axis we are uploading
        CurveValues m_updatingValues = null;    // values of the axis we are uploading
        Threading m_threadHelper = new Threading();
    }
}
