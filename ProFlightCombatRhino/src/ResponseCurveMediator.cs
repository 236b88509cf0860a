/*
 * Mediates between a response-curve editor, a set of axis radio buttons and an AxisCurveManager
 * for one device. Each axis is an AxisControl, stored in a dictionary by HID id and attached to
 * its radio's Tag. Checking a radio loads that axis's current values into the editor, and editor
 * changes flow back into the selected axis's CurrentValues. Device reports for the selected axis
 * move the crosshair, replies from the manager refresh stored and current values, and Apply
 * uploads the selected axis. While m_uploadingToAxis is set, Undo, crosshair updates and Apply are
 * held off until the finished or failed event clears it.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using ProFlightCombat.Rhino.Devices;
using Zalvazo.Devices;
using Zalvazo.Helpers;
using Zalvazo.WPF_ControlLib;
using ProFlightCombat.Components;

namespace ProFlightCombat.Rhino
{
    public class ResponseCurveMediator
    {
        // Constuctors

        public ResponseCurveMediator(AxisResponseCurveControl responseCurveControl)
        {
            m_responseCurveControl = responseCurveControl;
            responseCurveControl.ValueChanged += new EventHandler(Event_CurveEditor_ValueChanged);

            // Manager events are wired once here. The manager itself is kept across device
            // changes, and the Device setter only passes the new device on.
            m_axesManager.AxisDataReceived += new EventHandler<AxisDataReceivedEventArgs>(Event_AxesManager_AxisDataReceived);
            m_axesManager.UploadFailed += new EventHandler<System.IO.ErrorEventArgs>(Event_AxesManager_UploadFailed);
            m_axesManager.UploadFinished += new EventHandler(Event_AxesManager_UploadFinished);
            m_axesManager.UploadProgressUpdated += new EventHandler<Zalvazo.Devices.BulkDevice.ProgressEventArgs>(Event_AxesManager_UploadProgressUpdated);
            m_axesManager.UploadStarted += new EventHandler(Event_AxesManager_UploadStarted);
        }

        // Events
        public event EventHandler EnableUi;
        public event EventHandler DisableUi;
        public event EventHandler EnableApply;
        public event EventHandler DisableApply;

        // Properties
        public RhinoDevice Device
        {
            get { return m_device; }
            set
            {
                // The old device's four subscriptions are removed before switching, so no stale
                // device can trigger crosshair or UI updates.
                if (m_device != null) 
                {
                    m_device.HidReportData -= this.Event_DeviceReader_ValueChanged;
                    m_device.HidReportChanged -= this.Event_Device_Changed;
                    m_device.ControlChanged -= this.Event_Device_Changed;
                    m_device.BulkChanged -= this.Event_Device_Changed;
                }
               
                m_device = value;
                // The manager gets the same device, so its reply subscription follows the switch.
                m_axesManager.Device = value;
                
                if (m_device != null)
                {
                    m_device.HidReportData += this.Event_DeviceReader_ValueChanged;
                    // Report, control and bulk changes all lead to DeviceChanged, which re-checks
                    // IsComplete.
                    m_device.HidReportChanged += this.Event_Device_Changed;
                    m_device.ControlChanged += this.Event_Device_Changed;
                    m_device.BulkChanged += this.Event_Device_Changed;
                }

                // This also runs when the device is null, so the UI is disabled on disconnect.
                DeviceChanged();
            }
        }

        // Methods
        public void AddAxis(int bitCount, ProgressRadioButtton userControl, CurveValues initialValues, bool isReversed)
        {
            // create a new Axis control instance to store our values with.
            AxisControl axis = new AxisControl();
            // HidId becomes the dictionary key, so adding a second axis with the same id makes
            // Dictionary.Add throw after the radio has already been tagged.
            axis.HidId = initialValues.HidId;
            axis.BitCount = bitCount;
            axis.UserControl = userControl;
            axis.IsReversed = isReversed;

            // attach the axis to the user control's tag.
            userControl.Tag = axis;

            // set its initial values.
            axis.StoredValues = initialValues.Clone();
            // Stored and current values get separate clones, so editing CurrentValues never alters
            // StoredValues. The radio state is then derived from comparing the two.
            axis.CurrentValues = initialValues.Clone();
            axis.UpdateProgressRadioButttonState();

            // connect up the click event handler to the user control.
            axis.UserControl.Checked += this.Event_AxisRadio_Checked;

            // add the new axis to the dictionary at the end.
            m_axisDictionary.Add(axis.HidId, axis);
        }

        /// <summary>
        /// Returns null for an id that was never added.
        /// </summary>
        public AxisControl GetAxisControl(uint hidId)
        {
            if (m_axisDictionary.ContainsKey(hidId) == false)
            {
                return null;
            }
            else
            {
                return m_axisDictionary[hidId];
            }
        }

        public void Apply()
        {
            // Mediator state does not change here; the upload UI changes only when the manager
            // raises UploadStarted.
            m_axesManager.UploadAxisResponseCurve(m_selectedAxis.HidId, m_selectedAxis.BitCount, m_selectedAxis.CurrentValues);
        }

        public void Undo()
        {
            if (m_selectedAxis == null)
            {
                return;
            }

            // Undo is ignored during an upload, because the uploading axis's values are committed
            // when the upload finishes.
            if (m_uploadingToAxis != null)
            {
                return;
            }

            // The stored values are copied back into the axis's current values and into the
            // editor, and the editor then redraws.
            CurveValues.CopyCurveValues(m_selectedAxis.StoredValues, m_selectedAxis.CurrentValues);
            m_selectedAxis.CurrentValues.CopyCurveValues(m_selectedAxis.StoredValues);
            m_responseCurveControl.Values.CopyCurveValues(m_selectedAxis.StoredValues);
            m_responseCurveControl.UpdateCurve();
        }

        // Private Methods

        // Event Firers
        void FireEnableUi()
        {
            // The Apply state is refreshed before the UI is enabled, so listeners see a consistent
            // Apply button.
            UpdateApplyButtonStatus();
            if (EnableUi != null)
            {
                EnableUi(this, null);
            }
        }

        void FireDisableUi()
        {
            if (DisableUi != null)
            {
                DisableUi(this, null);
            }
        }

        void FireEnableApply()
        {
            if (EnableApply != null)
            {
                EnableApply(this, null);
            }
        }

        void FireDisableApply()
        {
            if (DisableApply != null)
            {
                DisableApply(this, null);
            }
        }

        // Helpers
        void UpdateReferencesToMatchSelectedAxisRadio(ProgressRadioButtton radio)
        {
            // The Tag was set in AddAxis. A radio without an AxisControl tag leaves no selection,
            // which disables Apply and stops crosshair updates.
            m_selectedAxis = radio.Tag as AxisControl;
            if (m_selectedAxis != null)
            {
                // The crosshair stays hidden until the next report for this axis makes it visible
                // again.
                m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Hidden;
                m_responseCurveControl.Values.CopyCurveValues(m_selectedAxis.CurrentValues);
                m_responseCurveControl.UpdateCurve();
                m_responseCurveControl.CurveEditor.ReverseCrosshairDirection = m_selectedAxis.IsReversed;
            }
        }

        /// <summary>
        /// One retrieve request is sent per axis; replies arrive separately through
        /// AxisDataReceived.
        /// </summary>
        void RetrieveAxisCurveData()
        {
            // enumerate through axis dictionary and download data from as many hid ids found.
            foreach (AxisControl axis in m_axisDictionary.Values)
            {
                m_axesManager.GetAxisCurveValues(axis.HidId);
            }
        }
        
        /// <summary>
        /// Apply is enabled only when no upload is running, an axis is selected and that axis's
        /// state is not Downloaded.
        /// </summary>
        void UpdateApplyButtonStatus()
        {
            if (m_uploadingToAxis != null)
            {
                FireDisableApply();
            }
            else
            {
                if (m_selectedAxis != null)
                {
                    if (m_selectedAxis.UserControl.DataState == ProgressRadioButtton.State.Downloaded)
                    {
                        FireDisableApply();
                    }
                    else
                    {
                        FireEnableApply();
                    }
                }
                else
                {
                    FireDisableApply();
                }
            }
        }
       
        void UpdateCrossHairPosition(object[] args)
        {
            // Crosshair movement is suppressed during an upload, because the editor is disabled
            // then.
            if (m_uploadingToAxis != null)
            {
                // no need to update as we are uploading...
                return;
            }

            HidControlEventArgs e = args[0] as HidControlEventArgs;

            double x;
            double y;
            // The raw report value is mapped through the axis's curve lookup to x and y fractions
            // of the editor's range.
            m_selectedAxis.GetCrossHairPositionPercentage(e.Value, out x, out y);
            m_responseCurveControl.CurveEditor.UpdateCrossHairPosition(x, y);
            m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Visible;
        }

        void DeviceChanged()
        {
            // The UI is enabled only for a complete device. Every time the device becomes
            // complete, all axes are downloaded again.
            if (m_device == null)
            {
                this.FireDisableUi();
                m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Hidden;
            }
            else
            {
                if (m_device.IsComplete == true)
                {
                    FireEnableUi();
                    this.RetrieveAxisCurveData();
                    m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Visible;
                }
                else
                {
                    this.FireDisableUi();
                    m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Hidden;
                }
            }
        }

        // Event Handlers

        void Event_DeviceReader_ValueChanged(object sender, HidControlEventArgs e)
        {
            if (m_selectedAxis == null)
            {
                return;
            }

            // Reports for any other axis are dropped. Matching ones are handed to the thread
            // helper before the editor is touched.
            if (e.Id != m_selectedAxis.HidId)
            {
                // this data isn't for the selected device...
                // don't do anything with it.
                return;
            }

            // update the cross hair
            m_threadHelper.MakeThreadSafe(this.UpdateCrossHairPosition, e);
        }

        void Event_AxisRadio_Checked(object sender, RoutedEventArgs e)
        {
            ProgressRadioButtton radio = sender as ProgressRadioButtton;
            UpdateReferencesToMatchSelectedAxisRadio(radio);
            UpdateApplyButtonStatus();
        }
        
        void Event_CurveEditor_ValueChanged(object sender, EventArgs e)
        {
            if (m_selectedAxis == null)
            {
                return;
            }

            // The editor's values are copied in, but CenterIndex is restored from the stored
            // values, so editing never changes the centre index. The radio state and Apply are
            // then recomputed.
            m_selectedAxis.CurrentValues.CopyCurveValues(m_responseCurveControl.Values);
            m_selectedAxis.CurrentValues.CenterIndex = m_selectedAxis.StoredValues.CenterIndex;
            m_selectedAxis.UpdateProgressRadioButttonState();

            // update the apply button to its correct state (can only be active if the selected axis has values that are different to 
            // already stored values. otherwise disabled.
            UpdateApplyButtonStatus();
        }

        void Event_Device_Changed(object sender, EventArgs e)
        {
            // update the state of the user interface.
            DeviceChanged();
        }

        // Event Handlers
        void Event_AxesManager_AxisDataReceived(object sender, AxisDataReceivedEventArgs e)
        {
            // need to update the stored values.
            uint hidId = e.Values.HidId;

            // Replies for ids that were never added are ignored.
            if (m_axisDictionary.ContainsKey(hidId) == true)
            {
                AxisControl currentAxis = m_axisDictionary[hidId];

                // The device's values overwrite both stored and current values, which discards
                // unapplied edits for that axis. UpdateCurve rebuilds the lookup used for the
                // crosshair.
                CurveValues.CopyCurveValues(e.Values, currentAxis.StoredValues);
                CurveValues.CopyCurveValues(e.Values, currentAxis.CurrentValues);
                currentAxis.UpdateProgressRadioButttonState();
                currentAxis.UpdateCurve();

                // The crosshair is hidden until the next report repositions it against the
                // refreshed curve.
                m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Hidden;

                if (m_selectedAxis != null)
                {
                    if (hidId == m_selectedAxis.HidId)
                    {
                        // update the display also.
                        m_responseCurveControl.Values.CopyCurveValues(currentAxis.CurrentValues);
                        m_responseCurveControl.UpdateCurve();
                    }
                }
            }              
        }

        void Event_AxesManager_UploadStarted(object sender, EventArgs e)
        {
            // Without a selection the mediator does not enter the uploading state, so Apply and
            // Undo stay governed as before.
            if (m_selectedAxis == null)
            {
                return;
            }

            m_responseCurveControl.IsEnabled = false;
            m_responseCurveControl.CurveEditor.CrosshairVisibility = Visibility.Hidden;
            // The axis is remembered separately, because the selection can change while the upload
            // runs.
            m_uploadingToAxis = m_selectedAxis;
            m_uploadingToAxis.UserControl.StartProgress();
            FireDisableApply();
        }

        void Event_AxesManager_UploadProgressUpdated(object sender, Zalvazo.Devices.BulkDevice.ProgressEventArgs e)
        {
            // Percent is scaled to a whole number; for example, 0.25 gives a progress of 25.
            m_uploadingToAxis.UserControl.Progress = (int)(e.Percent*100.0);
        }

        void Event_AxesManager_UploadFinished(object sender, EventArgs e)
        {
            // tell the device to run the response curve
            m_device.Control.SetFeature(new byte[] { 0x01, 0x01 });

            // copy our values over to the stored values.
            CurveValues.CopyCurveValues(m_uploadingToAxis.CurrentValues, m_uploadingToAxis.StoredValues);
            // Once the current values become the stored values, the lookup is rebuilt and the
            // radio state is compared again.
            m_uploadingToAxis.UpdateCurve();
            m_uploadingToAxis.UpdateProgressRadioButttonState();

            m_responseCurveControl.IsEnabled = true;
            m_uploadingToAxis.UserControl.EndProgress();
            // The field is cleared before UpdateApplyButtonStatus, so Apply depends only on the
            // selected axis's state.
            m_uploadingToAxis = null;

            UpdateApplyButtonStatus();
        }

        void Event_AxesManager_UploadFailed(object sender, System.IO.ErrorEventArgs e)
        {
            // A failed upload keeps the edited values as they are, so the axis still shows changes
            // pending and Apply becomes available again. A refused upload fails before it starts.
            if (m_uploadingToAxis != null)
            {
                m_uploadingToAxis.UserControl.EndProgress();
            }
            m_uploadingToAxis = null;
            m_responseCurveControl.IsEnabled = true;
            UpdateApplyButtonStatus();
        }

        // Fields
        AxisControl m_selectedAxis;
        RhinoDevice m_device = null;
        /// <summary>
        /// Non-null only from UploadStarted until the finished or failed handler runs.
        /// </summary>
        AxisControl m_uploadingToAxis = null;
        AxisResponseCurveControl m_responseCurveControl; //the control associated with the curve mediator

        // thread safe helper.
        Threading m_threadHelper = new Threading();

        // dictionary of axis for the current device, refreshed if device changes.
        Dictionary<uint, AxisControl> m_axisDictionary = new Dictionary<uint, AxisControl>();
        /// <summary>
        /// One manager is created per mediator and reused for every device assigned.
        /// </summary>
        AxisCurveManager m_axesManager = new AxisCurveManager();
    }
}
