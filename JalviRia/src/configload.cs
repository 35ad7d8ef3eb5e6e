/*
 * Holds the app settings in static fields and moves them to and from APPDATAPATH/config/app.cfg.
 * getappCFG reads every key into a fresh Settings, swaps it into CFG and then sets the opt_ fields
 * and ADMINPWD. setappConfig writes CFG and those fields back and saves the file. Both build the
 * path from Program.APPDATAPATH, so it must be set before either is called, as
 * SetupForm.LoadSettings does before getappCFG.
 */
using syrotor.reader.config;

namespace JalviRia
{
    /// <summary>
    /// The app config: APPDATAPATH/config/app.cfg, one "key=value" line each (see README).
    /// </summary>
    static class configload
    {
        internal class Settings
        {
            /// <summary>Output folder (server to client).</summary>
            internal string S1 = "";
            /// <summary>Input folder (client to server).</summary>
            internal string S2 = "";
            internal string LOGPATH = "";
            internal bool ENABLELOG = false;
            internal int LOGLEVEL = 0;
            internal int MAXLOGDAYS = 5;
            /// <summary>Minutes between transfer rounds.</summary>
            internal int INTERVALL = 1;
            /// <summary>Seconds a file of S2 must be unwritten before it is sent.</summary>
            internal int I1 = 10;
            internal int USEPREFCODE = 0;
        }

        internal static Settings CFG = new Settings();
        internal static string opt_usr;
        /// <summary>Lower-case MD5 hex of the password.</summary>
        internal static string opt_pwd;
        internal static string opt_mno;
        internal static string opt_fw;
        internal static string opt_fwn;
        internal static string ADMINPWD;

        /// <summary>
        /// A new CONFIGFILE is built on each call, and the path is taken from APPDATAPATH as it is
        /// at that moment.
        /// </summary>
        static CONFIGFILE File()
        {
            return new CONFIGFILE(Program.APPDATAPATH + "config" + Program.DirectorySeparatorChar + "app.cfg");
        }

        /// <summary>
        /// A value that does not parse as an int, such as "abc", an empty value or a missing key,
        /// gives the fallback. For example, LOGLEVEL then stays 0 and MAXLOGDAYS stays 5.
        /// </summary>
        static int Number(CONFIGFILE file, string key, int fallback)
        {
            return int.TryParse(file.getValue(key), out int value) ? value : fallback;
        }

        /// <summary>Loads the app config; false when it is missing (the values are then the defaults).</summary>
        internal static bool getappCFG()
        {
            CONFIGFILE file = File();
            // The values fill a fresh Settings, which replaces CFG only after every field is read,
            // so CFG holds either the old values or the new ones. The fallbacks passed to Number
            // are this object's own field defaults.
            var cfg = new Settings();
            cfg.S1 = file.getValue("S1");
            cfg.S2 = file.getValue("S2");
            cfg.LOGPATH = file.getValue("LOGPATH");
            // Only the exact text 1 turns logging on; any other value, including a missing key,
            // gives false.
            cfg.ENABLELOG = file.getValue("ENABLELOG") == "1";
            cfg.LOGLEVEL = Number(file, "LOGLEVEL", cfg.LOGLEVEL);
            cfg.MAXLOGDAYS = Number(file, "MAXLOGDAYS", cfg.MAXLOGDAYS);
            cfg.INTERVALL = Number(file, "INTERVALL", cfg.INTERVALL);
            cfg.I1 = Number(file, "I1", cfg.I1);
            cfg.USEPREFCODE = Number(file, "USEPREFCODE", cfg.USEPREFCODE);
            CFG = cfg;
            opt_usr = file.getValue("USER");
            opt_pwd = file.getValue("PASSWORD");
            opt_mno = file.getValue("MNO");
            opt_fw = file.getValue("HANDLER");
            opt_fwn = file.getValue("HANDLERNAME");
            ADMINPWD = file.getValue("ADMINPWD");
            return file.Exists;
        }

        /// <summary>
        /// Writes every setting, including the PASSWORD value and ADMINPWD as they are held, and
        /// returns true whenever save returns. ENABLELOG is written as 1 or 0, the form getappCFG
        /// reads back.
        /// </summary>
        internal static bool setappConfig()
        {
            CONFIGFILE file = File();
            file.setValue("S1", CFG.S1);
            file.setValue("S2", CFG.S2);
            file.setValue("LOGPATH", CFG.LOGPATH);
            file.setValue("ENABLELOG", CFG.ENABLELOG ? "1" : "0");
            file.setValue("LOGLEVEL", CFG.LOGLEVEL);
            file.setValue("MAXLOGDAYS", CFG.MAXLOGDAYS);
            file.setValue("INTERVALL", CFG.INTERVALL);
            file.setValue("I1", CFG.I1);
            file.setValue("USEPREFCODE", CFG.USEPREFCODE);
            file.setValue("USER", opt_usr);
            file.setValue("PASSWORD", opt_pwd);
            file.setValue("MNO", opt_mno);
            file.setValue("HANDLER", opt_fw);
            file.setValue("HANDLERNAME", opt_fwn);
            file.setValue("ADMINPWD", ADMINPWD);
            file.save();
            return true;
        }
    }
}
