using System;
using System.IO;
using System.ServiceProcess;

namespace JalviRia
{
    static class Program
    {
        internal static readonly string DirectorySeparatorChar = Path.DirectorySeparatorChar.ToString();
        /// <summary>Folder of the exe, ending with the separator.</summary>
        internal static readonly string PATHTOEXE = Path.GetDirectoryName(typeof(Program).Assembly.Location) + DirectorySeparatorChar;
        internal static readonly string EXENAME = Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location);
        internal const string APPNAME = "JalviRia";
        internal static readonly Version APP_VERSION = typeof(Program).Assembly.GetName().Version;
        internal static readonly DateTime APP_START = DateTime.Now;
        /// <summary>Data folder (config/, last/), set by OnStart.</summary>
        internal static string APPDATAPATH;

        /// <summary>
        /// No argument: runs as a service (host: mono-service). -console: runs the service in the console
        /// until Enter. -config: opens the setup.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Internal.SConfigurator.inifile = PATHTOEXE + EXENAME + ".ini";
            if (args.Length > 0 && args[0] == "-console")
            {
                Internal.DebugRun = true;
                Internal.ConsolenLog = true;
                var app = new syrotor202App();
                app.DoOnStart(args);
                Console.ReadLine();
                app.DoOnStop();
            }
            else if (args.Length > 0 && args[0] == "-config")
            {
                options.SetupForm.Run();
            }
            else
            {
                ServiceBase.Run(new syrotor202App());
            }
        }
    }
}
