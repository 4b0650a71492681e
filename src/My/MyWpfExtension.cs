using Microsoft.VisualBasic.Devices;

namespace pu_PrijsUpdater.My
{
    /// <summary>
    /// The My objects the program reads: the running application, for its assembly version, and
    /// the computer, for its file system.
    /// </summary>
    internal static class MyWpfExtension
    {
        private static readonly Computer mComputer = new Computer();

        internal static Application Application
        {
            get
            {
                return (Application)System.Windows.Application.Current;
            }
        }

        internal static Computer Computer
        {
            get
            {
                return mComputer;
            }
        }
    }
}
