using System.Windows;

namespace X_56_Rhino_Profiler
{
    public partial class App : Application
    {
    }
}
