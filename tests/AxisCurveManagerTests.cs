/*
 * Tests for AxisCurveManager and the crosshair of AxisControl, run against a StandInStick whose
 * control interface keeps reports and logs every feature report it is sent. Each test builds a
 * fresh stick and manager, subscribes to the manager's events before acting, and checks the
 * results right after the call, so the events are expected to be raised before the call returns.
 * The upload test counts the logged feature reports at each event to pin down the order of packets
 * around the bulk transfer.
 */
using System.Collections.Generic;
using System.Linq;
using ProFlightCombat.Rhino;
using ProFlightCombat.Rhino.Devices;
using Zalvazo.WPF_ControlLib.AxisResponseCurve;
using Xunit;

namespace Rhino.Tests
{
    public class AxisCurveManagerTests
    {
        const uint AxisX = (uint)AxisCurveManager.eAxis.Axis_X;

        /// <summary>
        /// Static and shared by every test, so a test that edits these values works on a Clone.
        /// </summary>
        static readonly CurveValues Kept = new CurveValues(AxisX, CurveType.Linear, 900, 800, 50, 512, 300);

        static StandInStick StickKeepingX()
        {
            StandInStick stick = new StandInStick();
            // The kept report is the axis block after the same four-byte header that the upload
            // later sends before the stored block, so reading the axis back returns Kept.
            stick.Control.Keep(new byte[] { 0x0B, 0x01, 0x00, 0x30 }.Concat(Kept.Serialize()).ToArray());
            return stick;
        }

        static List<CurveValues> Received(AxisCurveManager manager)
        {
            List<CurveValues> received = new List<CurveValues>();
            // The list only fills if the event fires during a later call on the manager, so the
            // caller subscribes before requesting.
            manager.AxisDataReceived += (s, e) => received.Add(e.Values);
            return received;
        }

        [Fact]
        public void AxisCurveIsReadFromTheDevice()
        {
            StandInStick stick = StickKeepingX();
            AxisCurveManager manager = new AxisCurveManager(stick.NewCompleteDevice());
            List<CurveValues> received = Received(manager);

            manager.GetAxisCurveValues(AxisX);

            // Assert.Single also proves the read raised the event exactly once.
            Assert.True(Assert.Single(received).EqualTo(Kept));
        }

        [Fact]
        public void NoAxisRequestUntilTheDeviceIsComplete()
        {
            StandInStick stick = StickKeepingX();
            RhinoDevice device = stick.NewRhinoDevice();
            // Only the control interface is added, so the device is not complete. Adding the
            // control sends its own two LED requests.
            device.AddControl(stick.Control);
            AxisCurveManager manager = new AxisCurveManager(device);
            List<CurveValues> received = Received(manager);

            manager.GetAxisCurveValues(AxisX);

            // Two reports means GetAxisCurveValues sent nothing while the device was incomplete.
            Assert.Equal(2, stick.Control.FeatureReports.Count);   // the two LED requests only
            Assert.Empty(received);
        }

        [Fact]
        public void ControlReportsOfOtherIdsAreIgnored()
        {
            StandInStick stick = StickKeepingX();
            // A kept LED brightness report, so the request below makes the control answer with a
            // report of a different id, which the manager must not treat as axis data.
            stick.Control.Keep(new byte[] { 0x09, 0x01, 0x02, 40 });
            RhinoDevice device = stick.NewCompleteDevice();
            AxisCurveManager manager = new AxisCurveManager(device);
            List<CurveValues> received = Received(manager);

            device.Control.SetFeature(stick.Brightness.GetCommand(0x09, 0x02));

            Assert.Empty(received);
        }

        [Fact]
        public void ApplyUploadsTheTableThenFinishesAndStoresTheCurve()
        {
            StandInStick stick = StickKeepingX();
            AxisCurveManager manager = new AxisCurveManager(stick.NewCompleteDevice());
            // Kept is shared, so the edited deadband goes on a copy.
            CurveValues edited = Kept.Clone();
            edited.Deadband = 100;
            List<string> events = new List<string>();
            List<double> progress = new List<double>();
            // The report count at each event shows which packets were sent before it.
            manager.UploadStarted += (s, e) => events.Add("started after " + stick.Control.FeatureReports.Count);
            manager.UploadProgressUpdated += (s, e) => progress.Add(e.Percent);
            manager.UploadFinished += (s, e) => events.Add("finished after " + stick.Control.FeatureReports.Count);
            manager.UploadFailed += (s, e) => events.Add("failed");

            // With 10 bits the table has 1024 entries of two bytes each, which gives the 2048
            // bytes checked below.
            manager.UploadAxisResponseCurve(AxisX, 10, edited);

            // the two LED requests, then the table update; the finish and store come after the bulk.
            Assert.Equal(new[] { "started after 3", "finished after 5" }, events);
            byte[][] packets = stick.Control.FeatureReports.Skip(2).ToArray();
            // Every feature report is padded to 64 bytes, whatever the length of its content.
            Assert.All(packets, p => Assert.Equal(64, p.Length));
            Assert.Equal(new byte[] { 0x0B, 0x03, 0x00, 0x30 }, packets[0].Take(4));
            Assert.Equal(new byte[] { 0x0B, 0x04, 0x00, 0x30 }, packets[1].Take(4));
            Assert.Equal(new byte[] { 0x0B, 0x01, 0x00, 0x30 }.Concat(edited.Serialize()), packets[2].Take(4 + CurveValues.BlockSize));
            byte[] table = stick.Bulk.UploadedData;
            Assert.Equal(2048, table.Length);
            // the edited deadband: a flat run of a tenth of each side around the centre, 512.
            Assert.All(new[] { 470, 512, 555 }, i => Assert.Equal(512, table[i * 2] << 8 | table[i * 2 + 1]));
            Assert.Equal(1.0, progress.Last());
            // OrderBy is stable, so this equality holds only if progress never went down.
            Assert.Equal(progress.OrderBy(p => p), progress);

            // Subscribed only now, so only the read-back below is counted, not anything raised
            // during the upload.
            List<CurveValues> received = Received(manager);
            manager.GetAxisCurveValues(AxisX);
            Assert.True(Assert.Single(received).EqualTo(edited));
        }

        [Fact]
        public void UploadToARemovedBulkEndpointFailsAndTheNextOneWorksOnce()
        {
            StandInStick stick = StickKeepingX();
            AxisCurveManager manager = new AxisCurveManager(stick.NewCompleteDevice());
            List<string> events = new List<string>();
            manager.UploadStarted += (s, e) => events.Add("started");
            manager.UploadFinished += (s, e) => events.Add("finished");
            manager.UploadFailed += (s, e) => events.Add("failed");

            stick.Bulk.Detach();
            // With the bulk endpoint gone, only UploadFailed fires, with no UploadStarted before
            // it.
            manager.UploadAxisResponseCurve(AxisX, 10, Kept);
            Assert.Equal(new[] { "failed" }, events);

            stick.Bulk.Attach();
            manager.UploadAxisResponseCurve(AxisX, 10, Kept);
            // Failed appears once: the earlier failure leaves nothing behind to be reported again
            // on the next upload.
            Assert.Equal(new[] { "failed", "started", "finished" }, events);
        }

        /// <summary>
        /// Places a raw 10-bit reading, 0 to 1023, on the stored curve, returning the input and
        /// output positions as fractions.
        /// </summary>
        static (double x, double y) Crosshair(CurveValues stored, int reported)
        {
            AxisControl axis = new AxisControl();
            axis.BitCount = 10;
            axis.StoredValues = stored;
            axis.GetCrossHairPositionPercentage(reported, out double x, out double y);
            return (x, y);
        }

        [Fact]
        public void LiveCrosshairPlacesReportedValuesOnTheStoredCurve()
        {
            // the device reports the curve's output; full output is reached at 3/4 of the input.
            CurveValues stored = new CurveValues(AxisX, CurveType.Linear, 500, 1000, 0, 511, 0);

            (double x, double y) = Crosshair(stored, 767);
            // 767 of 1023 is an output of about 0.75, half of the upper half. With X saturation
            // 500 the upper half reaches full output at an input of 0.75, so half output sits
            // halfway between 0.5 and 0.75, at 0.625.
            Assert.Equal(0.625, x, 0.002);
            Assert.Equal(0.75, y, 0.002);
            (x, y) = Crosshair(stored, 255);
            // Mirrored on the lower half: 255 gives an output of about 0.25 and an input of 0.375.
            Assert.Equal(0.375, x, 0.002);
            Assert.Equal(0.25, y, 0.002);
        }

        [Fact]
        public void CrosshairAtTheCentreSitsInTheMiddleOfTheDeadband()
        {
            (double x, double y) = Crosshair(new CurveValues(AxisX, CurveType.Linear, 1000, 1000, 200, 511, 0), 511);

            // A reading at the centre, 511, falls inside the flat deadband run and is placed at
            // its middle, 0.5 on both axes.
            Assert.Equal(0.5, x, 0.002);
            Assert.Equal(0.5, y, 0.002);
        }
    }
}
