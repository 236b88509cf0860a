using System.Drawing;
using System.IO;

namespace X_56_Rhino_Profiler.Properties
{
    /// <summary>
    /// The program's icons, embedded from src/Resources. Both are blank placeholders: the art is
    /// not part of this tree.
    /// </summary>
    internal static class Resources
    {
        internal static Icon RhinoProfiled
        {
            get { return LoadIcon("RhinoProfiled.ico"); }
        }

        internal static Icon RhinoUnprofiled
        {
            get { return LoadIcon("RhinoUnprofiled.ico"); }
        }

        private static Icon LoadIcon(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("X_56_Rhino_Profiler.Resources." + name))
            {
                return new Icon(stream);
            }
        }
    }
}
