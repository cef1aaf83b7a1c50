// Stand-in for AutoCAD's Autodesk.AutoCAD.Internal.Utils status-bar progress meter: the label is printed, positions are ignored.
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static int SetApplicationStatusBarProgressMeter(string label, int minPos, int maxPos)
        {
            CommandLine.NewLine();
            CommandLine.Write(label + "\n");
            return 0;
        }
        public static int SetApplicationStatusBarProgressMeter(int pos) => 0;
        public static void RestoreApplicationStatusBar() { }
    }
}
