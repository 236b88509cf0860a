// Does the editor program's part for the stick's device side: the stand-in device gets a starting
// state, its interfaces go to a RhinoDevice, and the library reads, uploads and saves through it.
using System;
using System.Collections.Generic;
using System.Linq;
using ProFlightCombat.Rhino;
using ProFlightCombat.Rhino.Devices;
using ProFlightCombat.Rhino.Devices.Features;
using Zalvazo.Devices;
using Zalvazo.Devices.WinUSB;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;

const ushort Vid = 0x0738;   // the stick, as the profiler registers it
const ushort Pid = 0x2221;
const string Path = @"\\?\hid#vid_0738&pid_2221";
uint axisX = (uint)AxisCurveManager.eAxis.Axis_X;

// The stick's interfaces as the enumeration hands them over, with what the device keeps: LED
// brightness 60, colour 00-80-FF, and the X axis block.
HidDevice control = new HidDevice(Path + "&mi_00", Vid, Pid, new HidCapabilities(64, 0));
HidDevice report = new HidDevice(Path + "&mi_01", Vid, Pid, new HidCapabilities(0, 8));
DataBulkEndpointDevice bulk = new DataBulkEndpointDevice(Path + "&mi_02", Vid, Pid);
control.Keep(new byte[] { 0x09, 0x01, 0x02, 60 });
control.Keep(new byte[] { 0x09, 0x01, 0x03, 0x00, 0x80, 0xFF });
CurveValues stored = new CurveValues(axisX, CurveType.Linear, 1000, 1000, 0, 512, 0);
control.Keep(new byte[] { 0x0B, 0x01, 0x00, (byte)axisX }.Concat(stored.Serialize()).ToArray());
control.Attach();
report.Attach();
bulk.Attach();

LedBrightnessFeature brightness = new LedBrightnessFeature();
LedRgbColourFeature colour = new LedRgbColourFeature();
RhinoDevice device = new RhinoDevice(Vid, Pid);
device.Features = new Dictionary<byte, FeatureBase> { { 0x02, brightness }, { 0x03, colour } };
device.AddControl(control);
device.AddHidReport(report);
device.AddBulk(bulk);
Console.WriteLine("Device complete: " + device.IsComplete);
Console.WriteLine("LED brightness " + brightness.Brightness + ", colour " + BitConverter.ToString(colour.ColourValue.Rgb));

AxisCurveManager axes = new AxisCurveManager(device);
CurveValues read = null;
axes.AxisDataReceived += (sender, e) => read = e.Values;
axes.UploadProgressUpdated += (sender, e) => Console.WriteLine("  uploaded " + e.Percent.ToString("P0"));
axes.UploadFinished += (sender, e) => Console.WriteLine("  upload finished");
axes.UploadFailed += (sender, e) => Console.WriteLine("  upload failed: " + e.GetException().Message);

axes.GetAxisCurveValues(axisX);
Print("X axis read", read);
CurveValues edited = read.Clone();
edited.Deadband = 50;
edited.Curvature = 400;
Console.WriteLine("Uploading the edited X axis curve (10 bits)");
axes.UploadAxisResponseCurve(axisX, 10, edited);
axes.GetAxisCurveValues(axisX);
Print("X axis read back", read);

brightness.Brightness = 90;
device.Control.SetFeature(brightness.GetCommand(0x09, 0x01));
device.SendSaveToDevice(device.GroupId);
brightness.Brightness = 0;   // forget it here, so the value printed is the device's
device.Control.SetFeature(brightness.GetCommand(0x09, 0x02));
Console.WriteLine("LED brightness set to 90, saved, read back: " + brightness.Brightness);

static void Print(string what, CurveValues values)
{
    Console.WriteLine(what + ": curve " + values.Curve + ", saturation X " + values.XSaturation + ", saturation Y " + values.YSaturation
                      + ", deadband " + values.Deadband + ", curvature " + values.Curvature + ", centre " + values.CenterIndex);
}
