// Stand-in for the parts of the editor program that hosts the library: the seed that it edits
// (Zalvazo.DeviceSeeds) and its UI strings (Pr0fileEditorForms.Localize), in plain English.
using System;

namespace Zalvazo.DeviceSeeds
{
    public class Seeds
    {
        private static readonly Seeds s_instance = new Seeds();

        public static Seeds Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The seed (device alias) that the editor programs.
        /// </summary>
        public Guid Seed { get; private set; }

        public void SetSeed(Guid seed)
        {
            Seed = seed;
        }
    }
}

namespace Pr0fileEditorForms
{
    public static class Localize
    {
        public static string SelectDeviceToProgram
        {
            get { return "Select the device to program"; }
        }

        public static string CalibrateAxes
        {
            get { return "Calibrate axes"; }
        }

        public static string UploadingDefaultAxisConfiguration
        {
            get { return "Uploading the default {0} configuration."; }
        }

        public static string SamplingAxisPosition
        {
            get { return "Recording sample data, please do not touch the controls."; }
        }

        public static string ReconfiguringAxis
        {
            get { return "Reconfiguring the {0} data."; }
        }
    }
}
