/*
 * Holds internal settings with defaults for logging, data paths and the service base addresses.
 * The class contains no logic, so the code that reads these values decides how they are used.
 */
using syrotor.logging;

namespace JalviRia.Service
{
    class SConfigurator
    {
        internal bool OVERWRITELOGGING = false;
        internal bool isSetDEBUGALL { get; set; } = false;
        internal int MAXLOGDAYS = 5;
        internal string appdatapath { get; set; }
        internal string inifile { get; set; }
        internal string LOGPATH = "";
        internal bool ENABLELOG = false;
        internal int LOGLEVEL = 0;

        #region IRL
        internal bool isSetSOCKETENDPOINT { get; set; } = false;
        internal bool isSetOAUTHENDPOINT { get; set; } = false;

        internal string DefaultApiBaseAdr = "https://restricted.api.example/ioapi/FileManager/";
        internal string DefaultAuthApiBaseAdr = "https://restricted.api.example/iooauth/";
        #endregion

    }
}
