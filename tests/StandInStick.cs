using System;
using System.Collections.Generic;
using ProFlightCombat.Rhino.Devices;
using ProFlightCombat.Rhino.Devices.Features;
using Zalvazo.Devices;
using Zalvazo.Devices.WinUSB;

namespace Rhino.Tests
{
    /// <summary>
    /// The stick's three interfaces on the stand-in device, attached under link names of their own,
    /// and a RhinoDevice for them holding the two LED features, as the editor program makes it.
    /// </summary>
    class StandInStick
    {
        public const ushort Vid = 0x0738;
        public const ushort Pid = 0x2221;

        public StandInStick()
        {
            // The new GUID gives each instance its own path, so sticks made in one run never share
            // link names; the &mi_00 to &mi_02 suffixes tell the interfaces apart.
            string path = @"\\?\hid#vid_0738&pid_2221#" + Guid.NewGuid().ToString("N");
            Control = new HidDevice(path + "&mi_00", Vid, Pid, new HidCapabilities(64, 0));
            Report = new HidDevice(path + "&mi_01", Vid, Pid, new HidCapabilities(0, 8));
            Bulk = new DataBulkEndpointDevice(path + "&mi_02", Vid, Pid);
            Control.Attach();
            Report.Attach();
            Bulk.Attach();
        }

        public HidDevice Control { get; }
        public HidDevice Report { get; }
        public DataBulkEndpointDevice Bulk { get; }

        public LedBrightnessFeature Brightness { get; } = new LedBrightnessFeature();
        public LedRgbColourFeature Colour { get; } = new LedRgbColourFeature();

        public RhinoDevice NewRhinoDevice()
        {
            RhinoDevice device = new RhinoDevice(Vid, Pid);
            // Keys 0x02 and 0x03 map to this stick's own feature objects, so a test can inspect
            // the very instances the device holds.
            device.Features = new Dictionary<byte, FeatureBase> { { 0x02, Brightness }, { 0x03, Colour } };
            return device;
        }

        public RhinoDevice NewCompleteDevice()
        {
            RhinoDevice device = NewRhinoDevice();
            device.AddControl(Control);
            device.AddHidReport(Report);
            device.AddBulk(Bulk);
            return device;
        }
    }
}
