/*
 * Runs the standard WPF shutdown, then ends the whole process with the same exit code. Info builds
 * a fresh AssemblyInfo for the executing assembly on every read.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic.ApplicationServices;

namespace pu_PrijsUpdater
{
    public partial class Application : System.Windows.Application
    {
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);
            // Environment.Exit runs only after base.OnExit, so the normal Exit handling happens
            // before the process is torn down.
            System.Environment.Exit(e.ApplicationExitCode);
        }


        internal AssemblyInfo Info
        {
            [DebuggerHidden]
            get
            {
                return new AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());
            }
        }
    }
}
