// Stand-in for the profiler host program that 002's Profiler.xaml.cs registers the devices with:
// its folders, its registry look-up, the profiler control and the device-group plug-in. A host
// program is not rebuilt: the profiling itself runs in the host, so this takes what it is given
// and has nothing to start or stop.
using System;
using System.Drawing;

namespace Saitek
{
    public static class Folders
    {
        public static string Root
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); }
        }

        public static string ProgramsRoot
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }
    }

    public static class Registry
    {
        /// <summary>
        /// The stand-in has no registry entry for any alias, so the default folder stays.
        /// </summary>
        public static void GetProfileDirectory(Guid alias, ref string profileDirectory)
        {
        }
    }
}

namespace Saitek.Profiler
{
    using Saitek.Profiler.Plugins;

    public class TorontoProfilerControl
    {
        public void AddSupportedAlias(Guid alias)
        {
        }

        public void AddPlugin(DeviceGroupProfiler plugin)
        {
        }

        public void Start()
        {
        }

        public void Close()
        {
        }
    }
}

namespace Saitek.Profiler.Plugins
{
    public class DeviceGroupProfiler
    {
        public DeviceGroupProfiler(string displayName, Icon unprofiledIcon, Icon profiledIcon, string programFilename, string profileDirectory)
        {
        }

        public void AddSupportedDevice(ushort vid, ushort pid)
        {
        }
    }
}
