/*
 * Runs a device profiler in the background from a hidden window. The constructor passes a default
 * profile folder by reference to a registry lookup and derives the program-links file path from
 * the result. Once the window's source is initialized, a named mutex lets only one process go on,
 * and any later instance closes itself. The first instance builds a device-group plugin for two
 * supported devices, registers two aliases, then adds the plugin and starts the profiler control,
 * which is closed again when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using Saitek.Profiler.Plugins;

namespace X_56_Rhino_Profiler
{
	public partial class Profiler : Window
	{
        private static readonly string HudFilename = Saitek.Folders.ProgramsRoot + @"\X56\HUD.exe";

        private static readonly System.Drawing.Icon ProfiledIcon = Properties.Resources.RhinoProfiled;
        private static readonly System.Drawing.Icon UnprofiledIcon = Properties.Resources.RhinoUnprofiled;

        private const string DisplayName = "X56 H.O.T.A.S.";
        private const string DeviceName = "X56";

        private Saitek.Profiler.TorontoProfilerControl m_profiler;
        /// <summary>
        /// Ownership is granted at construction only when this process creates the mutex, so the
        /// zero-timeout WaitOne below is what tells a second instance apart.
        /// </summary>
        private Mutex m_singleInstanceMutex = new Mutex(true, "{FFD5FDDE-71D4-4298-BB68-9ABCC0B8140F}");		    
 
        private string m_profileDirectory = Saitek.Folders.Root + @"\Default";
        private string m_profileLinksFilename;
		
		public Profiler()
		{
			InitializeComponent();

            // The window is never shown; it only hosts the profiler's lifetime.
            Visibility = System.Windows.Visibility.Hidden;

            Saitek.Registry.GetProfileDirectory(new Guid("5572B81B-C76B-40FA-8FB6-A3EE6D1A870C"), ref m_profileDirectory);
            m_profileLinksFilename = m_profileDirectory + @"\ProgramLinks.xml";
		}

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // A zero timeout returns false at once if another process holds the mutex, so this
            // instance closes before m_profiler is created.
            if (!m_singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
            {
                Close();

                return;
            }

            // Create a "Device Group" profiler for all devices of the set.
            DeviceGroupProfiler rhinoProfiler = new DeviceGroupProfiler(DisplayName, UnprofiledIcon, ProfiledIcon, HudFilename, m_profileDirectory);
            rhinoProfiler.AddSupportedDevice(0x0738, 0x2221);
            rhinoProfiler.AddSupportedDevice(0x0738, 0xA221);

            m_profiler = new Saitek.Profiler.TorontoProfilerControl();
            m_profiler.AddSupportedAlias(new Guid("5572B81B-C76B-40FA-8FB6-A3EE6D1A870C"));
            m_profiler.AddSupportedAlias(new Guid("1C5DC848-7201-4F31-B32F-AD723903E03E"));

            // Finally register our profiling devices and start up the profiler.
            m_profiler.AddPlugin(rhinoProfiler);
            m_profiler.Start();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // m_profiler is still null when the single-instance check closed the window early.
            if (m_profiler != null)
            {
                m_profiler.Close();
            }
        }
    }
}
