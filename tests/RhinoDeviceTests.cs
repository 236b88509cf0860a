/*
 * Tests how RhinoDevice takes and lets go of a stick's control, report and bulk interfaces, and
 * the LED settings it reads over the control interface. The device accepts an interface only if
 * its ids match and it is of the right kind, and holds one of each kind. Adding the control sends
 * two LED read requests, whose answers are expected to update the Brightness and Colour variables.
 * The last tests send LED values, read them back, save, and check the Colour byte rules.
 */
using System;
using System.Linq;
using ProFlightCombat.Rhino;
using ProFlightCombat.Rhino.Devices;
using Zalvazo.Devices;
using Zalvazo.Devices.WinUSB;
using Xunit;

namespace Rhino.Tests
{
    public class RhinoDeviceTests
    {
        [Fact]
        public void InterfacesMakeTheDeviceCompleteAndAreLetGoByLinkNameInAnyCase()
        {
            StandInStick stick = new StandInStick();
            RhinoDevice device = stick.NewRhinoDevice();
            int changes = 0;
            device.ControlChanged += (s, e) => changes++;
            device.HidReportChanged += (s, e) => changes++;
            device.BulkChanged += (s, e) => changes++;

            Assert.True(device.IsEmpty);
            Assert.True(device.AddControl(stick.Control));
            Assert.True(device.AddHidReport(stick.Report));
            // Control and report alone are not enough; IsComplete needs the bulk endpoint as well.
            Assert.False(device.IsComplete);
            Assert.True(device.AddBulk(stick.Bulk));
            Assert.True(device.IsComplete);
            Assert.NotEqual(Guid.Empty, device.GroupId);

            // Each removal uses a new device object whose link name is only upper-cased and whose
            // ids are zero, so interfaces are matched by link name alone, ignoring case.
            Assert.True(device.RemoveControl(new HidDevice(stick.Control.LinkName.ToUpperInvariant(), 0, 0, null)));
            Assert.True(device.RemoveHidReport(new HidDevice(stick.Report.LinkName.ToUpperInvariant(), 0, 0, null)));
            Assert.True(device.RemoveBulk(new DataBulkEndpointDevice(stick.Bulk.LinkName.ToUpperInvariant(), 0, 0)));
            Assert.True(device.IsEmpty);
            Assert.Equal(Guid.Empty, device.GroupId);
            // One change event for each of the three adds and each of the three removes.
            Assert.Equal(6, changes);
        }

        [Fact]
        public void OnlyOneInterfaceOfEachKindOfItsOwnIdsIsTaken()
        {
            StandInStick stick = new StandInStick();
            StandInStick other = new StandInStick();
            // The product id differs from the stick's, so every interface of the stick is refused.
            RhinoDevice throttle = new RhinoDevice(StandInStick.Vid, 0xA221);
            Assert.False(throttle.AddControl(stick.Control));
            Assert.False(throttle.AddHidReport(stick.Report));
            Assert.False(throttle.AddBulk(stick.Bulk));
            Assert.True(throttle.IsEmpty);

            RhinoDevice device = stick.NewRhinoDevice();
            // the report interface has no feature reports, the control interface no input values.
            Assert.False(device.AddControl(stick.Report));
            Assert.False(device.AddHidReport(stick.Control));
            Assert.True(device.AddControl(stick.Control));
            // A second control is refused while one is held, even with matching ids.
            Assert.False(device.AddControl(other.Control));
            Assert.True(device.AddBulk(stick.Bulk));
            Assert.False(device.AddBulk(other.Bulk));
            // Removing an interface the device does not hold returns false.
            Assert.False(device.RemoveControl(other.Control));
            // The refused control got no requests, so adding only reads the LEDs after an
            // interface is accepted.
            Assert.Empty(other.Control.FeatureReports);
        }

        [Fact]
        public void AddingTheControlReadsTheLedSettingsFromTheDevice()
        {
            StandInStick stick = new StandInStick();
            stick.Control.Keep(new byte[] { 0x09, 0x01, 0x02, 40 });
            // Kept answers for the brightness and colour requests that adding the control sends.
            stick.Control.Keep(new byte[] { 0x09, 0x01, 0x03, 10, 20, 30 });
            int changed = 0;
            stick.Brightness.FeatureVariableChanged = (s, e) => changed++;
            stick.Colour.FeatureVariableChanged = (s, e) => changed++;

            Assert.True(stick.NewRhinoDevice().AddControl(stick.Control));

            // The two requests are exactly these three-byte reports, brightness first, then
            // colour.
            Assert.Equal(new[] { new byte[] { 0x09, 0x02, 0x02 }, new byte[] { 0x09, 0x02, 0x03 } }, stick.Control.FeatureReports);
            Assert.Equal((byte)40, stick.Brightness.GetValue());
            Assert.Equal(new byte[] { 10, 20, 30 }, stick.Colour.GetValue());
            // FeatureVariableChanged fires once for each variable read.
            Assert.Equal(2, changed);
        }

        [Fact]
        public void BrightnessFromTheDeviceIsClampedAt100()
        {
            StandInStick stick = new StandInStick();
            stick.Control.Keep(new byte[] { 0x09, 0x01, 0x02, 150 });

            stick.NewRhinoDevice().AddControl(stick.Control);

            // A kept brightness of 150 is stored as 100.
            Assert.Equal((byte)100, stick.Brightness.Brightness);
        }

        [Fact]
        public void LedSettingsSentAreReadBackAndSaved()
        {
            StandInStick stick = new StandInStick();
            RhinoDevice device = stick.NewCompleteDevice();

            stick.Brightness.Brightness = 70;
            stick.Colour.ColourValue.Rgb = new byte[] { 1, 2, 3 };
            // SetFeature returns 0 for each accepted report.
            Assert.Equal(0, device.Control.SetFeature(stick.Brightness.GetCommand(0x09, 0x01)));
            Assert.Equal(0, device.Control.SetFeature(stick.Colour.GetCommand(0x09, 0x01)));
            // Values are zeroed locally, so the reads below can only restore them from the device.
            stick.Brightness.Brightness = 0;
            stick.Colour.ColourValue.Rgb = new byte[] { 0, 0, 0 };

            // The control answers each request with the last report of that kind it was sent, so
            // 70 and 1, 2, 3 come back.
            device.Control.SetFeature(stick.Brightness.GetCommand(0x09, 0x02));
            device.Control.SetFeature(stick.Colour.GetCommand(0x09, 0x02));
            Assert.Equal((byte)70, stick.Brightness.Brightness);
            Assert.Equal(new byte[] { 1, 2, 3 }, stick.Colour.ColourValue.Rgb);

            device.SendSaveToDevice(device.GroupId);
            // The save request is expected to be the last feature report sent.
            Assert.Equal(FeatureIds.SaveToEepromPacket(), stick.Control.FeatureReports.Last());
        }

        [Fact]
        public void ColourTakesExactlyThreeBytes()
        {
            Colour colour = new Colour { Red = 1, Green = 2, Blue = 3 };

            // Rgb accepts exactly three bytes. Two or four throw, and the earlier colour is left
            // unchanged.
            Assert.Throws<ArgumentException>(() => colour.Rgb = new byte[] { 9, 9 });
            Assert.Throws<ArgumentException>(() => colour.Rgb = new byte[] { 9, 9, 9, 9 });
            Assert.Equal(new byte[] { 1, 2, 3 }, colour.Rgb);
        }
    }
}
