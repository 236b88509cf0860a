/*
 * Recalibrates a list of axes on a worker thread while the window shows progress. First, each axis
 * is given the default linear curve. Then all axes are sampled together for two seconds through
 * HidReportData while the stick is left untouched, and each axis's average becomes the CenterIndex
 * of its curve. Finally each axis's own curve is uploaded and AxisCalibrated is raised. Every
 * upload blocks on a ManualResetEvent that the finished and failed handlers set, and any failure
 * closes the window.
 */
using Zalvazo.Helpers;
using Zalvazo.Devices;
using Zalvazo.Devices.BulkDevice;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Pr0fileEditorForms;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;
using ProFlightCombat.Rhino.Devices;

namespace ProFlightCombat.Rhino.Pages
{
    /// <summary>
    /// Interaction logic for RecalibrationWindow.xaml
    /// </summary>
    public partial class RecalibrationWindow : Window
    {
        /// <summary>
        /// Carries the axis whose final curve has just been uploaded.
        /// </summary>
        public class AxisCalibratedEventArgs : EventArgs
        {
            public AxisCalibratedEventArgs(CalibrationAxis axis)
            {
                Axis = axis;
            }

            public CalibrationAxis Axis { get; private set; }
        }

        /// <summary>
        /// HidId is matched against report ids during sampling, BitCount is passed to each upload,
        /// and CurrentCurveValues receives the measured centre before it is uploaded.
        /// </summary>
        public class CalibrationAxis
        {
            public CalibrationAxis(string name, uint hidId, int bitCount, CurveValues currentCurveValues)
            {
                Name = name;
                HidId = hidId;
                BitCount = bitCount;
                CurrentCurveValues = currentCurveValues;
            }

            public string Name{ get; private set; }
            public CurveValues CurrentCurveValues { get; private set; }
            public uint HidId { get; private set; }
            public int BitCount { get; private set; }
        }
        /// <summary>
        /// Averages the report values for one HID id. Its receiver is subscribed to HidReportData
        /// only during the sampling period.
        /// </summary>
        private class AxisSampler
        {
            private int m_numberOfSamples;
            private int m_totalCount;
            private uint m_hidId;
            public AxisSampler(uint hidId)
            {
                this.m_hidId = hidId;
            }


            public void Reset()
            {
                m_totalCount = 0;
                m_numberOfSamples = 0;
            }

            /// <summary>
            /// Integer mean, truncated. Samples 510, 511 and 513 give 1534 / 3 = 511. Returns 0
            /// when no sample arrived.
            /// </summary>
            public ushort Result()
            {
                if (m_numberOfSamples == 0)
                {
                    return 0;
                }

                return (ushort)(m_totalCount / m_numberOfSamples);
            }

            public void HidReportDataReceiver(object sender, HidControlEventArgs e)
            {
                if (e.Id != m_hidId)
                {
                    return;
                }

                m_numberOfSamples++;
                m_totalCount += e.Value;
            }
        }


        /// <summary>
        /// Sampling period in milliseconds, passed to Thread.Sleep.
        /// </summary>
        private const int SAMPLE_TIMEOUT = 2000;
        /// <summary>
        /// Set by the upload-failed handler and read by UploadAxisData after its wait ends.
        /// </summary>
        private bool m_uploadError = false;
        /// <summary>
        /// Status texts for the three phases. UpdateStringForAxis replaces them with localized,
        /// upper-cased versions for the current axis.
        /// </summary>
        private string m_uploadingAxisString = "Uploading the default X-Axis configuration.";
        private string m_samplingDataString = "Recording sample data, please do not touch the stick.";
        private string m_uploadingUserAxisString = "Reconfiguring the X-Axis data.";

        private Threading m_threadHelper = new Threading();
        private List<CalibrationAxis> m_calibrationAxisList = new List<CalibrationAxis>();
        private AxisCurveManager m_axesManager = new AxisCurveManager();
        /// <summary>
        /// Set by both the upload-finished and upload-failed handlers; UploadAxisData waits on it.
        /// </summary>
        private ManualResetEvent m_uploadFinished = new ManualResetEvent(false);

        /// <summary>
        /// Default linear curve uploaded to each axis before sampling. The same instance is reused
        /// for every axis.
        /// </summary>
        private CurveValues m_initialValues = new CurveValues((uint)AxisCurveManager.eAxis.Axis_X, CurveType.Linear, 1000,
                                                              1000, 0, 500, 0);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            w_titleLabel.Content = Localize.CalibrateAxes.ToUpper() + " //";
        }

        public RecalibrationWindow(RhinoDevice device)
        {
            InitializeComponent();
            m_axesManager.Device = device;

            m_axesManager.UploadFailed += Event_AxesManager_UploadFailed;
            m_axesManager.UploadFinished += Event_AxesManager_UploadFinished;
            m_axesManager.UploadProgressUpdated += Event_AxesManager_UploadProgressUpdated;
            m_axesManager.UploadStarted += Event_AxesManager_UploadStarted;

            w_progressBar.Foreground = Brushes.Green;
            w_progressBar.Background = Brushes.Yellow;

            Title = Localize.CalibrateAxes.ToUpper();

            // Makes the application's first window the owner, so this window opens centred on it.
            Owner = Application.Current.Windows[0];
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Thread_Calibration holds this lock for its whole run, so an axis added during
        /// calibration waits until the run ends and is never calibrated.
        /// </summary>
        public void AddCalibrationAxis(CalibrationAxis axis)
        {
            lock (m_calibrationAxisList)
            {
                m_calibrationAxisList.Add(axis);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs on a new thread so the sleep and the blocking upload waits do not freeze the UI
            // thread.
            new Thread(Thread_Calibration).Start();
        }

        private void UpdateStringForAxis(string name)
        {
            m_uploadingAxisString = string.Format(Localize.UploadingDefaultAxisConfiguration, name).ToUpper();
            m_samplingDataString = Localize.SamplingAxisPosition.ToUpper();
            m_uploadingUserAxisString = string.Format(Localize.ReconfiguringAxis, name).ToUpper();
        }

        private void Thread_Calibration()
        {
            lock (m_calibrationAxisList)
            {
                foreach (CalibrationAxis axis in m_calibrationAxisList)
                {
                    UpdateStringForAxis(axis.Name);
                    // Runs on the worker thread, so every UI change goes through m_threadHelper.
                    m_threadHelper.MakeThreadSafe(UpdateText, m_uploadingAxisString);
                    if (!UploadAxisData(axis, m_initialValues))
                    {
                        m_threadHelper.MakeThreadSafe(Close);
                        return;
                    }
                }



                Dictionary<CalibrationAxis, AxisSampler> samplerMap = new Dictionary<CalibrationAxis, AxisSampler>();
                m_threadHelper.MakeThreadSafe(UpdateText, m_samplingDataString);
                m_threadHelper.MakeThreadSafe(SetProgressBarVisibility, Visibility.Collapsed);

                // All samplers are subscribed before the single sleep, so every axis is sampled
                // over the same two seconds.
                foreach (CalibrationAxis axis in m_calibrationAxisList)
                {
                    AxisSampler axisSampler = new AxisSampler(axis.HidId);
                    m_axesManager.Device.HidReportData += axisSampler.HidReportDataReceiver;
                    samplerMap[axis] = axisSampler;
                }


                Thread.Sleep(SAMPLE_TIMEOUT);

                foreach (CalibrationAxis axis in m_calibrationAxisList)
                {
                    AxisSampler axisSampler = samplerMap[axis];
                    m_axesManager.Device.HidReportData -= axisSampler.HidReportDataReceiver;
                    // If no report arrived for this axis, the centre becomes 0.
                    axis.CurrentCurveValues.CenterIndex = axisSampler.Result();
                }

                foreach (CalibrationAxis axis in m_calibrationAxisList)
                {
                    UpdateStringForAxis(axis.Name);
                    m_threadHelper.MakeThreadSafe(UpdateText, m_uploadingUserAxisString);

                    // Stops at the first failed upload, so AxisCalibrated is raised only for the
                    // axes uploaded before it.
                    if (!UploadAxisData(axis, axis.CurrentCurveValues))
                    {
                        m_threadHelper.MakeThreadSafe(Close);
                        return;
                    }

                    m_threadHelper.MakeThreadSafe(FireAxisCalibrated, axis);
                }
            }
            // Reached only after every axis has been uploaded successfully.
            m_threadHelper.MakeThreadSafe(Close);
        }


        public event EventHandler<AxisCalibratedEventArgs> AxisCalibrated;
         
        /// <summary>
        /// Called through m_threadHelper with the axis in args[0].
        /// </summary>
        private void FireAxisCalibrated(object[] args)
        {
             if (AxisCalibrated == null)
            {
                return;
            }
             this.AxisCalibrated(this, new AxisCalibratedEventArgs(args[0] as CalibrationAxis));          
        }

        /// <summary>
        /// Turns the event-based upload into a blocking call. Returns false when the failed handler
        /// ran.
        /// </summary>
        private bool UploadAxisData(CalibrationAxis axis, CurveValues values)
        {
            m_uploadError = false;
            // The reset must come before the upload starts; otherwise a signal left from the
            // previous axis would release the wait at once.
            m_uploadFinished.Reset();
            m_axesManager.UploadAxisResponseCurve(axis.HidId, axis.BitCount, values);        
            m_uploadFinished.WaitOne();
            return !m_uploadError;         
        }

        private void UpdateProgressRadioButttonState(object[] args)
        {
            AxisControl axisControl = args[0] as AxisControl;
            axisControl.UpdateProgressRadioButttonState();
        }

        private void UpdateText(object[] args)
        {
            w_text.Text = args[0] as string;
        }

        private void SetProgressBarVisibility(object[] args)
        {
            w_progressBar.Visibility = (Visibility)args[0];
        }

        private void SetProgressBarValue(object[] args)
        {
            w_progressBar.Value = (double)args[0];
        }

        private void Event_AxesManager_UploadStarted(object sender, EventArgs e)
        {
            // Shows the progress bar again, since it was collapsed during sampling.
            m_threadHelper.MakeThreadSafe(SetProgressBarVisibility, Visibility.Visible);
        }

        private void Event_AxesManager_UploadProgressUpdated(object sender, ProgressEventArgs e)
        {
            m_threadHelper.MakeThreadSafe(SetProgressBarValue, e.Percent);
        }

        private void Event_AxesManager_UploadFinished(object sender, EventArgs e)
        {
            m_uploadFinished.Set();
        }

        /// <summary>
        /// The flag is set before signalling, so UploadAxisData sees it as soon as its wait ends.
        /// </summary>
        private void Event_AxesManager_UploadFailed(object sender, System.IO.ErrorEventArgs e)
        {
            m_uploadError = true;
            m_uploadFinished.Set();
        }
    }
}
