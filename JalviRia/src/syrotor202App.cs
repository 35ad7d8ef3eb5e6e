/*
 * Runs as a Windows service that keeps two local folders in step with a remote file manager API.
 * OnStart layers INI values over defaults, creates the app data folders, loads the app config and
 * logging, and checks the in and out directories and write access. It then starts a background
 * thread that wires the OAuth events, restores the saved pull keys and launches the worker. Once a
 * token and user info have both arrived, the worker fetches the server config each interval,
 * pushes settled input files in batches, pulls new files into the output folder and saves the pull
 * keys. The OAuth handlers, the worker and OnStop share the token, user info, isauth and the
 * running flags through fields, and an Unauthorized reply anywhere clears isauth so the worker
 * waits for a new sign-in.
 */
using JalviRia.Service;

using System;
using System.Collections.Generic;

using System.Linq;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Principal;
using System.Net;
using System.Threading;
using syrotor.reader.ini;
using syrotor.logging;


namespace JalviRia
{
    /// <summary>
    /// Service host class; the ServiceBase overrides OnStart and OnStop drive the whole lifetime,
    /// and the other members run on the two background threads they start.
    /// </summary>
    class syrotor202App : ServiceBase
    {
        /// <summary>
        /// Lets other code in the assembly run the same start path that the service control manager
        /// triggers through the protected OnStart.
        /// </summary>
        internal void DoOnStart(string[] p)
        {
            this.OnStart(p);
        }

        /// <summary>
        /// Lets other code in the assembly run the protected OnStop shutdown path directly.
        /// </summary>
        internal void DoOnStop()
        {
            this.OnStop();
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Set only after every start check in OnStart has passed; OnStop joins the two threads
        /// only when it is true, because before that neither thread exists.
        /// </summary>
        bool FullStarting = false;
        /// <summary>
        /// Thread running RunThreadFunc, which does the OAuth setup and starts the worker.
        /// </summary>
        System.Threading.Thread _FRunThread;
        /// <summary>
        /// Written by RunThreadFunc as its last step and read by OnStop on another thread (hence
        /// volatile); while false, OnStop still waits for or aborts that thread.
        /// </summary>
        volatile bool StartIsend = false;

        /// <summary>
        /// Loop condition of the worker; OnStop clears it, and the worker sees the change after its
        /// current one-second sleep.
        /// </summary>
        volatile bool WorkerRunning = true;
        private System.Threading.Thread _Worker;
        
        /// <summary>
        /// Access token delivered by the OAuth event; passed to every GetConfig, Push and Pull
        /// call.
        /// </summary>
        private string _tokenforaction = null;
        /// <summary>
        /// User info delivered by the token info event; the worker counts the session as signed in
        /// only while this is non-null and a token is present.
        /// </summary>
        private syrotor.api.poauth.defination.InternalDataResponse UserInfo = null;
        /// <summary>
        /// Created at the start of the worker thread; ProcSendReciveFileList also uses it, so that
        /// method is only reached from the worker after creation.
        /// </summary>
        private syrotor.api.filemanager.Client fmclient;

        /// <summary>
        /// Map of numeric id to key that is sent with each Pull and replaced by the pulllist the
        /// server returns; stored on disk as "id,key" entries joined by ';'.
        /// </summary>
        private Dictionary<int, string> LastKeyPull = new Dictionary<int, string>();//lastcall
        /// <summary>
        /// Text form of LastKeyPull as last read from or written to lastKeys.file.
        /// </summary>
        private string LastKeyFileContext = "";
        /// <summary>
        /// True once a token and user info are both present; cleared by a null token info or any
        /// Unauthorized reply, which makes the worker fetch the config again.
        /// </summary>
        private bool isauth = false;

        private bool Running = true;

        public syrotor202App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Turns on the log system from one of two sources: the INI LOGGING section when
        /// OVERWRITELOGGING is set, otherwise the loaded app config. A LOGPATH equal to the exe
        /// folder gets "Logs" plus a separator appended, so logs go to a subfolder. Short selects
        /// the overload without app name and max log days. WithFirstLine writes the path and level
        /// as the first entry. Nothing is enabled when the chosen ENABLELOG is false.
        /// </summary>
        public static void InitLog(bool WithFirstLine, bool Short)
        {
            if (Internal.SConfigurator.OVERWRITELOGGING)
            {
                if (Internal.SConfigurator.LOGPATH == Program.PATHTOEXE)
                {
                    Internal.SConfigurator.LOGPATH += "Logs" + Program.DirectorySeparatorChar;
                }
                if (Internal.SConfigurator.ENABLELOG)
                {
                    if (Short)
                        LogManager.EnableLogSystem("",Internal.SConfigurator.LOGPATH, LogManager.IntToLogLevel(Internal.SConfigurator.LOGLEVEL));
                    else
                        LogManager.EnableLogSystem("", Program.APPNAME, Internal.SConfigurator.LOGPATH, LogManager.IntToLogLevel(Internal.SConfigurator.LOGLEVEL), Internal.SConfigurator.MAXLOGDAYS);
                    if (WithFirstLine)
                        Internal.LogDebugMessage("Log: " + Internal.SConfigurator.LOGPATH + " (" + LogManager.IntToLogLevel(Internal.SConfigurator.LOGLEVEL) + ")", true);
                }
            }
            else
            {
                if (configload.CFG.LOGPATH == Program.PATHTOEXE)
                {
                    configload.CFG.LOGPATH += "Logs" + Program.DirectorySeparatorChar;
                }
                if (configload.CFG.ENABLELOG)
                {
                    if (Short)
                        LogManager.EnableLogSystem("",configload.CFG.LOGPATH, LogManager.IntToLogLevel(configload.CFG.LOGLEVEL));
                    else
                        LogManager.EnableLogSystem("", Program.APPNAME, configload.CFG.LOGPATH, LogManager.IntToLogLevel(configload.CFG.LOGLEVEL), configload.CFG.MAXLOGDAYS);
                    if (WithFirstLine)
                        Logger.LogThis("Log: " + configload.CFG.LOGPATH + " (" + LogManager.IntToLogLevel(configload.CFG.LOGLEVEL) + ")", LogLevel.Test);
                }
            }
        }

        /// <summary>
        /// Start sequence: INI overrides, proxy, endpoint and data path defaults, folder creation,
        /// app config, logging, login check, directory and write checks, and finally the run
        /// thread. Every failure goes through SetEx, which logs and throws, so the service start
        /// fails instead of running half configured. The method returns quickly because the OAuth
        /// and worker setup happen on the run thread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (File.Exists(Internal.SConfigurator.inifile))
            {
                INIREADER tmpreader = new INIREADER(Internal.SConfigurator.inifile);

                // Each INI value is used only when it is non-blank and the matching SConfigurator
                // flag or value is not already set, so a value set earlier wins over the INI file.
                if (!string.IsNullOrWhiteSpace(tmpreader.getValue("SERVICE", "SOCKETENDPOINT", false)) && !Internal.SConfigurator.isSetSOCKETENDPOINT)
                {
                    Internal.SOCKETENDPOINT = tmpreader.getValue("SERVICE", "SOCKETENDPOINT", false);
                }
                if (!string.IsNullOrWhiteSpace(tmpreader.getValue("SERVICE", "OAUTHENDPOINT", false)) && !Internal.SConfigurator.isSetOAUTHENDPOINT)
                {
                    Internal.OAUTHENDPOINT = tmpreader.getValue("SERVICE", "OAUTHENDPOINT", false);
                }
                if (!string.IsNullOrWhiteSpace(tmpreader.getValue("SERVICE", "APPDATAPATH", false)) && string.IsNullOrWhiteSpace(Internal.SConfigurator.appdatapath))
                {
                    Internal.SConfigurator.appdatapath = tmpreader.getValue("SERVICE", "APPDATAPATH", false);
                }

                if (!Internal.SConfigurator.isSetDEBUGALL)
                {
                    // Only the exact text "1" turns on debug messages; any other value, including
                    // a missing key, turns them off unless DEBUGALL was already set.
                    Internal.WriteANYMessages = tmpreader.getValue("SERVICE", "DEBUGMESSAGES", false) == "1";
                }

                // The proxy block is read only when USEPROXY has a value and ProxySetter is not
                // already set; each proxy field is copied only when its INI value is non-blank, so
                // blank keys keep the current values.
                if (!string.IsNullOrWhiteSpace(tmpreader.getValue("PROXY", "USEPROXY", false)) && !Internal.ProxySetter.IsSet)
                {
                    Internal.ProxySetter.UseProxy = tmpreader.getValue("PROXY", "USEPROXY", false) == "1";
                    if (Internal.ProxySetter.UseProxy)
                    {
                        if (!string.IsNullOrWhiteSpace(tmpreader.getValue("PROXY", "URL", false)))
                        {
                            Internal.ProxySetter.ProxyUrl = tmpreader.getValue("PROXY", "URL", false);
                        }
                        if (!string.IsNullOrWhiteSpace(tmpreader.getValue("PROXY", "USER", false)))
                        {
                            Internal.ProxySetter.ProxyUser = tmpreader.getValue("PROXY", "USER", false);
                        }
                        if (!string.IsNullOrWhiteSpace(tmpreader.getValue("PROXY", "PASS", false)))
                        {
                            Internal.ProxySetter.ProxyPassword = tmpreader.getValue("PROXY", "PASS", false);
                        }
                        if (!string.IsNullOrWhiteSpace(tmpreader.getValue("PROXY", "DOMAIN", false)))
                        {
                            Internal.ProxySetter.ProxyDomain = tmpreader.getValue("PROXY", "DOMAIN", false);
                        }
                    }
                }

                // Any non-empty OVERWRITE value, not only "1", makes InitLog use this section.
                // ENABLELOG can only be switched on here, and Int32.Parse throws on a non-numeric
                // MAXLOGDAYS or LOGLEVEL, which aborts the start.
                if (tmpreader.getValue("LOGGING", "OVERWRITE", false) != "")
                {
                    Internal.SConfigurator.OVERWRITELOGGING = true;
                    if (tmpreader.getValue("LOGGING", "ENABLELOG", false) == "1")
                    {
                        Internal.SConfigurator.ENABLELOG = true;
                    }
                    if (tmpreader.getValue("LOGGING", "LOGPATH", false) != "")
                    {
                        Internal.SConfigurator.LOGPATH = tmpreader.getValue("LOGGING", "LOGPATH", false);
                    }
                    if (tmpreader.getValue("LOGGING", "MAXLOGDAYS", false) != "")
                    {
                        Internal.SConfigurator.MAXLOGDAYS = Int32.Parse(tmpreader.getValue("LOGGING", "MAXLOGDAYS", false));
                    }
                    if (tmpreader.getValue("LOGGING", "LOGLEVEL", false) != "")
                    {
                        Internal.SConfigurator.LOGLEVEL = Int32.Parse(tmpreader.getValue("LOGGING", "LOGLEVEL", false));
                    }
                }
            }
            // Applied whether or not the INI file exists, so proxy settings made before OnStart
            // still take effect.
            Internal.ProxySetter.SetProxy();

            // Endpoints left blank by the INI file and earlier settings fall back to the
            // SConfigurator defaults.
            if (string.IsNullOrWhiteSpace(Internal.SOCKETENDPOINT))
            {
                Internal.SOCKETENDPOINT = Internal.SConfigurator.DefaultApiBaseAdr;
            }
            if (string.IsNullOrWhiteSpace(Internal.OAUTHENDPOINT))
            {
                Internal.OAUTHENDPOINT = Internal.SConfigurator.DefaultAuthApiBaseAdr;
            }

            if (string.IsNullOrWhiteSpace(Internal.SConfigurator.appdatapath))
            {
                // Default data folder is CommonApplicationData\Norvezo\<exe name>\, which ends
                // with a separator because the "config" and "last" paths below are built by
                // appending to it.
                Internal.SConfigurator.appdatapath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Program.DirectorySeparatorChar + "Norvezo" + Program.DirectorySeparatorChar + Program.EXENAME + Program.DirectorySeparatorChar;
            }
            // Created before APPDATAPATH is published so the "config" and "last" subfolders below,
            // and the state files GetLastKeys and SetLastKeys write into "last", have a place to
            // live.
            if (!System.IO.Directory.Exists(Internal.SConfigurator.appdatapath))
            {
                System.IO.Directory.CreateDirectory(Internal.SConfigurator.appdatapath);
            }
            Program.APPDATAPATH = Internal.SConfigurator.appdatapath;
            if (!System.IO.Directory.Exists(Program.APPDATAPATH + "config" + Program.DirectorySeparatorChar))
            {
                System.IO.Directory.CreateDirectory(Program.APPDATAPATH + "config" + Program.DirectorySeparatorChar);
            }
            if (!System.IO.Directory.Exists(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar))
            {
                System.IO.Directory.CreateDirectory(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar);
            }
            
            // A false result from loading the app config leads to the SetEx in the else branch.
            if (configload.getappCFG())
            {
                if (configload.CFG.ENABLELOG)
                {
                    // Adds the trailing separator before InitLog, whose "Logs" suffix and the log
                    // system rely on a folder path ending in one.
                    if (!configload.CFG.LOGPATH.EndsWith(Program.DirectorySeparatorChar))
                    {
                        configload.CFG.LOGPATH += Program.DirectorySeparatorChar;
                    }
                }
                InitLog(true, false);

                // All four login values (user, password, the mno number and the fw handler) are
                // required; any blank one stops the start before threads exist.
                if (string.IsNullOrWhiteSpace(configload.opt_pwd) || string.IsNullOrWhiteSpace(configload.opt_fw) || string.IsNullOrWhiteSpace(configload.opt_mno) || string.IsNullOrWhiteSpace(configload.opt_usr))
                {
                    SetEx("Configuration is not OK (no login details). Break Loading");
                    return;
                }
                Internal.LogMessage("BEGIN SERVICE START", LogLevel.Warning);

                // S1 and S2 need a trailing separator because output file paths are later built by
                // plain concatenation, as in S1 + foldername.
                if (!configload.CFG.S1.EndsWith(Program.DirectorySeparatorChar))
                {
                    configload.CFG.S1 += Program.DirectorySeparatorChar;
                }
                if (!configload.CFG.S2.EndsWith(Program.DirectorySeparatorChar))
                {
                    configload.CFG.S2 += Program.DirectorySeparatorChar;
                }

                Internal.LogInfoMessage("Using output directory (Norvezo to Client) " + configload.CFG.S1);
                Internal.LogInfoMessage("Using input directory  (Client to Norvezo)" + configload.CFG.S2);

                // S1 is where received files are written and S2 is where files to send are read;
                // both must exist at start.
                if (!Directory.Exists(configload.CFG.S1) || !Directory.Exists(configload.CFG.S2))
                {
                    SetEx("cant find in and out directory! please check the path!");
                    return;
                }
                // Tests writing in the app data folder, not in S1 or S2.
                if (!TryCanWrite())
                {
                    SetEx("Cant write testfile. Please check the servicepermissions!");
                    return;
                }

                FullStarting = true;

                // Background thread, so it does not keep the process alive, and OnStart returns
                // without waiting for the OAuth setup.
                _FRunThread = new Thread(RunThreadFunc);
                _FRunThread.Name = "FRunThread";
                _FRunThread.IsBackground = true;
                _FRunThread.Start();

                Internal.LogMessage("END SERVICE START", LogLevel.Warning);

            }
            else
            {
                SetEx("Configuration is not OK. Break Loading");
                return;
            }

        }

        /// <summary>
        /// Hooks the OAuth events before Init so values raised during Init reach the handlers, then
        /// loads the saved pull keys before the worker exists so its first Pull already sends them.
        /// ThreadsActive is checked before each step so a stop that arrives during OAuth setup
        /// skips starting the worker. StartIsend is set on every path, telling OnStop there is
        /// nothing left to wait for.
        /// </summary>
        private void RunThreadFunc()
        {
            if (Internal.ThreadsActive)
            {
                Internal.IOAuth.OnOAuthAccessToken += new JalviRia.Service.OAuthManager.EventOAuthAccessTokenDelegate(IOAuth_OnOAuthAccessToken);
                Internal.IOAuth.OnTokenInfo += new JalviRia.Service.OAuthManager.EventTokenInfoDelegate(IOAuth_OnTokenInfo);
                // The mno value is passed as a number; Internal.TryGetNumber turns it into an int.
                Internal.IOAuth.SetCredentials(configload.opt_usr, configload.opt_pwd, Internal.TryGetNumber(configload.opt_mno));
                Internal.IOAuth.Init();
            }
            if (Internal.ThreadsActive)
            {
                GetLastKeys();
                Internal.LogInfoMessage("Start Worker");

                _Worker = new Thread(WorkerThreadFunc);
                _Worker.Name = "WorkerThread";
                _Worker.IsBackground = true;
                _Worker.Start();
            }

            Internal.LogDebugMessage("RunThreadFunc.end",false);
            StartIsend = true;
        }

        /// <summary>
        /// Runs on the OAuth side; the worker reads the new token on its next loop.
        /// </summary>
        void IOAuth_OnOAuthAccessToken(string token)
        {
            _tokenforaction = token;
        }

        /// <summary>
        /// A null info clears isauth at once; a non-null info is only stored, and the worker sets
        /// isauth itself once a token is also present.
        /// </summary>
        void IOAuth_OnTokenInfo(syrotor.api.poauth.defination.InternalDataResponse TokenInfo)
        {
            if (TokenInfo == null)
            {
                isauth = false;
            }
            UserInfo = TokenInfo;
        }

        /// <summary>
        /// Polling loop of the service. It wakes every second but does a full round only on the
        /// first pass or when more than intervalSeconds have passed since the last one; for
        /// INTERVALL 5 that is 5 * 60 = 300 seconds. A round may fetch the config, then pushes
        /// settled files from S2 and pulls files into S1. The server handler and vehicle lists live
        /// only in this method.
        /// </summary>
        private void WorkerThreadFunc()
        {
            

            bool isvalid = false;
            int intervalSeconds = configload.CFG.INTERVALL * 60;
            // Files last written within I1 seconds are left for a later round so a file still
            // being written is not sent; with I1 = 10, a file written 4 seconds ago waits.
            int settleSeconds = configload.CFG.I1;//Write time out
            // Push batch size: the server gets at most this many files per Push call.
            int max_ack_file = 5;

            // MinValue makes the first signed-in pass run a round immediately.
            DateTime lastconfigcall = DateTime.MinValue;

            fmclient = new syrotor.api.filemanager.Client(Internal.SOCKETENDPOINT);
            // Identifies this client to the server with exe name, version, machine name and the
            // app start time formatted as yyyyMMddHHmmss.
            fmclient.SetApplication(Program.EXENAME,Program.APP_VERSION.ToString(), System.Environment.MachineName,Program.APP_START.ToString("yyyyMMddHHmmss"));


            List<syrotor.api.filemanager.defination.ConfigVehicle> myvehicles = new List<syrotor.api.filemanager.defination.ConfigVehicle>();
            Dictionary<string, string> serverHandlers = new Dictionary<string, string>();

            do
            {
                // isauth means a token and user info are both present. It turns true only once
                // both events have delivered values, and isvalid is cleared so the config is
                // fetched again after each new sign-in.
                if (!isauth)
                {
                    isvalid = false;
                    if (UserInfo != null && !string.IsNullOrWhiteSpace(_tokenforaction))
                    {
                        isauth = true;
                    }
                }
                if (isauth)//coninfo ok
                {
                    TimeSpan ts = DateTime.Now.Subtract(lastconfigcall);
                    if (ts.TotalSeconds > intervalSeconds || lastconfigcall == DateTime.MinValue)
                    {
                        lastconfigcall = DateTime.Now;


                        // The config is fetched only while isvalid is false; once valid, it stays
                        // so until a sign-out clears it, so later rounds skip GetConfig.
                        if (!isvalid)
                        {
                            syrotor.api.filemanager.Client.Config configResult = fmclient.GetConfig(_tokenforaction, false, false, 0, Internal.TryGetNumber(configload.opt_mno));
                            bool setauth = true;
                            
                            

                            // On OK the server's handler map and vehicle list replace the local
                            // ones, with null turned into empty collections so the checks below
                            // never see null.
                            if (configResult.State == System.Net.HttpStatusCode.OK)
                            {
                                if (configResult.Data.availablehandler != null)
                                {
                                    serverHandlers = configResult.Data.availablehandler;    
                                }
                                else
                                {
                                    serverHandlers = new Dictionary<string, string>();
                                }
                                if (configResult.Data.availablevehicle != null)
                                {
                                    myvehicles = configResult.Data.availablevehicle;
                                }
                                else
                                {
                                    myvehicles = new List<syrotor.api.filemanager.defination.ConfigVehicle>();
                                }
                            }
                            else
                            {
                                // On any failure both lists are emptied; Unauthorized also resets
                                // auth, while other errors clear setauth so no handler decision is
                                // made and the fetch is retried next interval.
                                myvehicles = new List<syrotor.api.filemanager.defination.ConfigVehicle>();
                                serverHandlers = new Dictionary<string, string>();
                                if (configResult.State == System.Net.HttpStatusCode.Unauthorized)
                                {
                                    isauth = false;
                                    Internal.IOAuth.ResetAuth();
                                }
                                else
                                {
                                    setauth = false;
                                }
                            }

                            if (isauth && setauth)
                            {
                                
                                // The configured handler must be one of the server's handler keys.
                                // The vehicle count only leads to an error log and does not change
                                // validity.
                                if(serverHandlers.ContainsKey(configload.opt_fw))
                                {
                                    isvalid = true;
                                    int refnos = 0;
                                    foreach (syrotor.api.filemanager.defination.ConfigVehicle vehicle in myvehicles)
                                    {
                                        if (!string.IsNullOrWhiteSpace(vehicle.refno))
                                        {
                                            refnos++;
                                        }
                                    }
                                    if (refnos == 0)
                                    {
                                        Internal.LogMessage("No vehicles with refno!", LogLevel.Error);
                                    }
                                }
                                else if (serverHandlers.Count == 1)
                                {
                                    // With exactly one server handler that differs from the
                                    // configured one, the loop picks out that only entry and
                                    // ResetFileWorker switches the config to it. isvalid stays
                                    // false, so the next round fetches the config again and now
                                    // matches.
                                    string key = "";
                                    string val = "";
                                    foreach (KeyValuePair<string,string> kv in serverHandlers)
                                    {
                                        key = kv.Key;
                                        val = kv.Value;
                                    }
                                    ResetFileWorker(key, val);
                                }
                                else//unknow
                                {
                                    // Reached with zero handlers, or several handlers none of
                                    // which is configured. Stop runs OnStop on this worker thread,
                                    // which is why OnStop does not join or abort the current
                                    // thread.
                                    Internal.LogMessage("Cant find filemode, shutdown application!", LogLevel.Error);
                                    Stop();
                                }
                            }
                        }
                        //work fw
                        
                        if (isvalid)
                        {
                            // Push stage: S2 may have vanished since start, so it is checked on
                            // every round.
                            if (Directory.Exists(configload.CFG.S2))
                            {
                                string[] paths = Directory.GetFiles(configload.CFG.S2);
                                List<FileInfo> settledFiles = new List<FileInfo>();
                                foreach (string path in paths)
                                {
                                    FileInfo fi = new FileInfo(path);
                                    TimeSpan sinceWrite = DateTime.Now.Subtract(fi.LastWriteTime);
                                    if (sinceWrite.TotalSeconds > settleSeconds)
                                    {
                                        settledFiles.Add(fi);
                                    }
                                }
                                if (settledFiles.Count > 0)
                                {

                                    // Files are sorted with DateCompareFileInfo and then reversed,
                                    // so they are sent in the reverse of that comparer's order.
                                    FileInfo[] toSend = settledFiles.ToArray();
                                    Array.Sort(toSend, new DateCompareFileInfo());
                                    Array.Reverse(toSend);

                                    List<syrotor.api.filemanager.defination.File> sendFiles = new List<syrotor.api.filemanager.defination.File>();
                                    Dictionary<string, FileInfo> NameToFI = new Dictionary<string, FileInfo>();
                                    foreach (FileInfo fi in toSend)
                                    {
                                        // A push that returned Unauthorized clears isauth.
                                        // Stopping here keeps the remaining files on disk until
                                        // the next round after a new sign-in.
                                        if (!isauth)
                                        {
                                            break;//break loading, perform auth again
                                        }

                                        syrotor.api.filemanager.defination.File sendFile = new syrotor.api.filemanager.defination.File();
                                        sendFile.name = fi.Name;
                                        sendFile.created = fi.CreationTimeUtc;
                                        // The whole file is read into memory for the request.
                                        sendFile.data = File.ReadAllBytes(fi.FullName);
                                        sendFiles.Add(sendFile);
                                        // Keyed by lowercased name so the names in the server's
                                        // state replies match regardless of case when files are
                                        // deleted.
                                        NameToFI[sendFile.name.ToLower()] = fi;
                                        // Sends a full batch as soon as it reaches max_ack_file;
                                        // for 12 settled files that is 5 and 5 inside the loop and
                                        // the last 2 after it.
                                        if (sendFiles.Count >= max_ack_file)
                                        {
                                            ProcSendReciveFileList(sendFiles, NameToFI);

                                            sendFiles = new List<syrotor.api.filemanager.defination.File>();
                                            NameToFI = new Dictionary<string, FileInfo>();
                                        }
                                    }
                                    // The remainder is sent only if no earlier batch in this round
                                    // returned Unauthorized.
                                    if (sendFiles.Count > 0)
                                    {
                                        if (isauth)
                                        {
                                            ProcSendReciveFileList(sendFiles, NameToFI);
                                        }
                                    }
                                }
                            }
                            if (Directory.Exists(configload.CFG.S1))
                            {
                                // Sends the saved key map along with the handler and prefcode
                                // settings; the reply's pulllist becomes the new key map below.
                                syrotor.api.filemanager.Client.PullResponse pullResult = fmclient.Pull(_tokenforaction, false, false, 0, Internal.TryGetNumber(configload.opt_mno), configload.opt_fw,configload.CFG.USEPREFCODE,LastKeyPull);
                                if (pullResult.State == System.Net.HttpStatusCode.OK)
                                {
                                    if (pullResult.Data.files != null && pullResult.Data.files.Count > 0)
                                    {
                                        foreach (syrotor.api.filemanager.defination.File sfile in pullResult.Data.files)
                                        {
                                            Internal.LogMessage("Recive file: " + sfile.name + " " + sfile.data.Length + " " + sfile.created.ToString(), LogLevel.Verbose);
                                            try
                                            {
                                                string foldername = "";
                                                if (!string.IsNullOrWhiteSpace(sfile.folder)){
                                                    // Both slash kinds become the platform separator and
                                                    // a trailing separator is added; on Windows a folder
                                                    // "a/b" becomes "a\b\".
                                                    foldername = sfile.folder.Replace("\\", Program.DirectorySeparatorChar).Replace("/", Program.DirectorySeparatorChar);
                                                    if (!foldername.EndsWith(Program.DirectorySeparatorChar))
                                                    {
                                                        foldername += Program.DirectorySeparatorChar;
                                                    }
                                                    // Throws IOException when the folder resolves
                                                    // outside S1; the catch below then logs it and this
                                                    // file is skipped.
                                                    GetPathInBase(configload.CFG.S1, foldername);
                                                    if (!System.IO.Directory.Exists(configload.CFG.S1 + foldername))
                                                    {
                                                        try
                                                        {
                                                            System.IO.Directory.CreateDirectory(configload.CFG.S1 + foldername);
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            Internal.LogMessage("Cant create folder " + configload.CFG.S1 + foldername + "!", LogLevel.Error, ex, true);
                                                            // If the subfolder cannot be created, the file is
                                                            // written straight into S1 instead.
                                                            foldername = "";
                                                        }
                                                    }
                                                }

                                                // Checked again with the file name, so a name that
                                                // climbs out of the folder is also rejected and only
                                                // logged.
                                                File.WriteAllBytes(GetPathInBase(configload.CFG.S1, foldername + sfile.name), sfile.data);
                                                Internal.LogMessage("Write recived file " + sfile.name + " successfully.", LogLevel.Warning);
                                            }
                                            catch (Exception e)
                                            {
                                                Internal.LogMessage("Cant write file " + sfile.name + "!", LogLevel.Error, e, true);
                                            }
                                        }
                                    }

                                    // The server's pulllist replaces the keys; a null or empty
                                    // list clears them. The file is rewritten after every OK pull,
                                    // so a restart resumes from the latest keys.
                                    if (pullResult.Data.pulllist != null && pullResult.Data.pulllist.Count > 0)
                                    {
                                        LastKeyPull = pullResult.Data.pulllist;
                                    }
                                    else
                                    {
                                        LastKeyPull = new Dictionary<int, string>();
                                    }
                                    SetLastKeys();
                                }
                                else if (pullResult.State != System.Net.HttpStatusCode.NoContent)
                                {
                                    Internal.LogMessage("Recive error: (" + pullResult.State + ") " + pullResult.ExceptionMessage, LogLevel.Error);
                                    // NoContent is not treated as an error and leaves the keys
                                    // unchanged; Unauthorized also resets auth.
                                    if (pullResult.State == System.Net.HttpStatusCode.Unauthorized)
                                    {
                                        isauth = false;
                                        Internal.IOAuth.ResetAuth();
                                    }
                                }
                            }
                            else
                            {
                                Internal.LogMessage("cant produce recived files! The recivefolder is not in my range!", LogLevel.Error);
                            }
                        }
                    }
                }
                // Runs on every pass, signed in or not, so stopping takes up to about one second
                // plus any round in progress.
                System.Threading.Thread.Sleep(1000);
            } while (WorkerRunning);
            Internal.LogMessage("EndWorkerThread", LogLevel.Verbose);
        }

        /// <summary>
        /// Switches this install to a new handler: clears the pull keys in memory and in
        /// lastKeys.file (the file is only rewritten if it exists), records "mno;fw" in
        /// lastfw.file, then saves the handler id and name in the app config. Because lastfw.file
        /// already matches on the next start, GetLastKeys keeps the cleared state instead of
        /// resetting it again.
        /// </summary>
        void ResetFileWorker(string fw,string fwn)
        {
            LastKeyPull = new Dictionary<int, string>();
            if (File.Exists(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file"))
            {
                Internal.LogMessage("reset state file to: " + configload.opt_mno + ";" + fw, LogLevel.Warning);
                LastKeyFileContext = "";
                File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file", LastKeyFileContext);
            }
            File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file", configload.opt_mno + ";" + fw);

            configload.opt_fwn = fwn;//write new fwname
            configload.opt_fw = fw;//write fw
            if (configload.setappConfig())
            {
                Internal.LogMessage("new configuration written.", LogLevel.Warning);
            }
            
        }

        /// <summary>
        /// Pushes one batch and handles the reply: each file the server reports with state 1 is
        /// deleted from S2, others stay on disk and are sent again in a later round. Files returned
        /// with the push reply are written into S1 the same way as pulled files. A state name not
        /// found in NameToFI throws in the lookup and is logged as a failed delete.
        /// </summary>
        void ProcSendReciveFileList(List<syrotor.api.filemanager.defination.File> files, Dictionary<string, FileInfo> NameToFI)
        {
            foreach (syrotor.api.filemanager.defination.File sendFile in files)
            {
                Internal.LogMessage("Sending: " + sendFile.name + " " + sendFile.data.Length + " " + sendFile.created.ToString(), LogLevel.Verbose);
            }
            syrotor.api.filemanager.Client.PushResponse pushResult = fmclient.Push(_tokenforaction, false, false, 0, Internal.TryGetNumber(configload.opt_mno),configload.opt_fw, configload.CFG.USEPREFCODE, files);
            if (pushResult.State == System.Net.HttpStatusCode.OK)
            {
                Internal.LogMessage("Push: (" + pushResult.State + ") " + pushResult.ExceptionMessage + ", code: " + pushResult.Data.state + (pushResult.Data.files != null && pushResult.Data.files.Count > 0 ? ", files: " + pushResult.Data.files.Count : "") + (pushResult.Data.states != null && pushResult.Data.states.Count > 0 ? ", statecount: " + pushResult.Data.states.Count : ""), LogLevel.Verbose);

                if (pushResult.Data.states != null && pushResult.Data.states.Count > 0)
                {
                    foreach (syrotor.api.filemanager.defination.State stat in pushResult.Data.states)
                    {
                        Internal.LogMessage(stat.name + " state: (" + stat.state + ") " + stat.exception + ", message: " + stat.message, LogLevel.Verbose);

                        if (stat.state == 1)
                        {
                            //delete
                            try
                            {
                                // The lowercased state name must match a key built for this batch.
                                NameToFI[stat.name.ToLower()].Delete();
                            }
                            catch (Exception ex)
                            {
                                Internal.LogMessage("Cant delete file " + stat.name + "!", LogLevel.Error, ex, true);
                            }
                        }
                        else
                        {
                            Internal.LogMessage("Server dont ack the file " + stat.name + " with state: (" + stat.state + ") " + stat.exception + ", message: " + stat.message, LogLevel.Error);
                        }

                    }
                }
                // Files returned by the server are placed under S1 with the same folder handling
                // and path check as in the pull stage.
                if (Directory.Exists(configload.CFG.S1))
                {
                    if (pushResult.Data.files != null && pushResult.Data.files.Count > 0)
                    {
                        foreach (syrotor.api.filemanager.defination.File sfile in pushResult.Data.files)
                        {
                            Internal.LogMessage("Recive file: " + sfile.name + " " + sfile.data.Length + " " + sfile.created.ToString(), LogLevel.Verbose);
                            try
                            {
                                string foldername = "";
                                if (!string.IsNullOrWhiteSpace(sfile.folder))
                                {
                                    // Same normalization as in the pull stage: mixed slashes
                                    // become the platform separator and a trailing separator is
                                    // added.
                                    foldername = sfile.folder.Replace("\\", Program.DirectorySeparatorChar).Replace("/", Program.DirectorySeparatorChar);
                                    if (!foldername.EndsWith(Program.DirectorySeparatorChar))
                                    {
                                        foldername += Program.DirectorySeparatorChar;
                                    }
                                    // Throws IOException for a folder outside S1; the catch below
                                    // logs it and skips this file.
                                    GetPathInBase(configload.CFG.S1, foldername);
                                    if (!System.IO.Directory.Exists(configload.CFG.S1 + foldername))
                                    {
                                        try
                                        {
                                            System.IO.Directory.CreateDirectory(configload.CFG.S1 + foldername);
                                        }
                                        catch (Exception ex)
                                        {
                                            Internal.LogMessage("Cant create folder " + configload.CFG.S1 + foldername + "!", LogLevel.Error, ex, true);
                                            foldername = "";
                                        }
                                    }
                                }

                                File.WriteAllBytes(GetPathInBase(configload.CFG.S1, foldername + sfile.name), sfile.data);
                                Internal.LogMessage("Write recived file " + sfile.name + " successfully.", LogLevel.Warning);
                            }
                            catch (Exception e)
                            {
                                Internal.LogMessage("Cant write file " + sfile.name + "!", LogLevel.Error, e, true);
                            }
                        }
                    }
                }
                else
                {
                    Internal.LogMessage("cant produce recived files! The recivefolder is not in my range!", LogLevel.Error);
                    return;
                }
            }
            else if (pushResult.State != System.Net.HttpStatusCode.NoContent)
            {
                Internal.LogMessage("Push error: (" + pushResult.State + ") " + pushResult.ExceptionMessage, LogLevel.Error);
                // Unauthorized clears isauth and resets the token. The worker loop then waits for
                // a new token before doing further work.
                if (pushResult.State == System.Net.HttpStatusCode.Unauthorized)
                {
                    isauth = false;
                    Internal.IOAuth.ResetAuth();
                }
            }
        }

        /// <summary>
        /// Try parse number, returns 0 if it is not positive
        /// </summary>
        /// <param name="test">Text to parse</param>
        int TryGetNumber(string test)
        {
            if (!string.IsNullOrWhiteSpace(test))
            {
                if(Validater.Numbers(test))
                {
                    int c = 0;
                    if (Int32.TryParse(test, out c))
                    {
                        if (c > 0)
                            return c;
                    }
                }
            }
            return 0;
        }


        void GetLastKeys()
        {
            // One-time move of the state files from the exe folder into app data; the marker file
            // holding the UTC time stops the copy from repeating, and the copies overwrite any
            // existing files.
            if (!File.Exists(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "app_migration.txt"))
            {
                //copy old
                if (System.IO.File.Exists(Program.PATHTOEXE + "lastKeys.file"))
                {
                    System.IO.File.Copy(Program.PATHTOEXE + "lastKeys.file", Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file", true);
                }
                if (System.IO.File.Exists(Program.PATHTOEXE + "lastfw.file"))
                {
                    System.IO.File.Copy(Program.PATHTOEXE + "lastfw.file", Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file", true);
                }
                File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "app_migration.txt", System.DateTime.UtcNow.ToString());
            }

            if (File.Exists(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file"))
            {
                // The saved keys are kept only if lastfw.file holds exactly "mno;fw" for the
                // current login, trimmed so a trailing newline still matches; a missing or
                // different lastfw.file clears both files and rewrites the marker with the current
                // values.
                LastKeyFileContext = File.ReadAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file");
                bool setnewdefault = false;
                if (File.Exists(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file"))
                {
                    string lastfw = File.ReadAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file");
                    if (lastfw.Trim() != configload.opt_mno + ";" + configload.opt_fw)
                    {
                        Internal.LogMessage("Reset state file: " + lastfw + "/" + configload.opt_mno + ";" + configload.opt_fw, LogLevel.Warning);
                        setnewdefault = true;
                    }
                }
                else
                {
                    setnewdefault = true;
                }
                if (setnewdefault)
                {
                    Internal.LogMessage("Perform reset state file to: " + configload.opt_mno + ";" + configload.opt_fw, LogLevel.Warning);
                    LastKeyFileContext = "";
                    File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file", LastKeyFileContext);
                    File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file", configload.opt_mno + ";" + configload.opt_fw);
                }

                // Parses "id,key" pairs split on ';'; "3,abc;7,def" gives {3:"abc", 7:"def"}.
                // Empty entries and entries without exactly two parts are skipped, and a later
                // entry with the same id overwrites an earlier one.
                if (LastKeyFileContext != "" && LastKeyFileContext.Contains(","))
                {
                    string[] entries = LastKeyFileContext.Split(';');
                    foreach (string entry in entries)
                    {
                        if (entry != "")
                        {
                            string[] parts = entry.Split(',');
                            if (parts.Length == 2)
                            {
                                int id = TryGetNumber(parts[0]);
                                LastKeyPull[id] = parts[1];
                            }
                        }
                    }
                }
            }
            else
            {
                // A first start ties the keys that SetLastKeys writes to this login, so the next
                // start keeps them.
                File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastfw.file", configload.opt_mno + ";" + configload.opt_fw);
            }
            Internal.LogMessage("GetLastKeys: " + LastKeyFileContext, LogLevel.Verbose);
        }

        /// <summary>
        /// Rebuilds the "id,key;id,key" text from LastKeyPull in the dictionary's enumeration order
        /// and rewrites lastKeys.file whole; the format matches what GetLastKeys parses.
        /// </summary>
        void SetLastKeys()
        {
            LastKeyFileContext = "";
            foreach (int key in LastKeyPull.Keys)
            {
                LastKeyFileContext += (LastKeyFileContext != "" ? ";" : "") + key + "," + LastKeyPull[key];
            }
            File.WriteAllText(Program.APPDATAPATH + "last" + Program.DirectorySeparatorChar + "lastKeys.file", LastKeyFileContext);
            Internal.LogMessage("SetLastKeys: " + LastKeyFileContext, LogLevel.Verbose);
        }

        /// <summary>
        /// Resolves the base and the combined path to absolute form and requires the result to
        /// start with the base plus a separator, compared without case. With base "C:\out",
        /// "..\x.txt" resolves to "C:\x.txt" and throws IOException. The added separator keeps
        /// "C:\out2\..." from passing as inside "C:\out", and a rooted relative path replaces the
        /// base in Path.Combine, so it is rejected as well.
        /// </summary>
        private static string GetPathInBase(string basePath, string relativePath)
        {
            string fullBase = Path.GetFullPath(basePath);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(fullBase, relativePath));
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path " + relativePath + " is outside of " + basePath);
            }
            return fullPath;
        }

        /// <summary>
        /// Writes and deletes a small test file in APPDATAPATH; any exception is logged and gives
        /// false.
        /// </summary>
        bool TryCanWrite()
        {
            try
            {
                File.WriteAllText(Program.APPDATAPATH + "test.file", "testcontext");
                File.Delete(Program.APPDATAPATH + "test.file");
                return true;
            }
            catch (Exception ex)
            {
                Internal.LogMessage("TryCanWrite Exception", LogLevel.Error, ex, true);
            }
            return false;
        }

        /// <summary>
        /// Logs and then always throws, so the return statements after its calls in OnStart are
        /// never reached; the exception makes the service start fail.
        /// </summary>
        void SetEx(string p)
        {
            Internal.LogMessage("Service Exception: " + p, LogLevel.Error);
            throw new Exception(p);
        }

        /// <summary>
        /// Shutdown order: mark shutdown, then, only after a full start, wait up to 3 seconds each
        /// for the run thread (only if it has not finished) and the worker, aborting on timeout.
        /// Exceptions from Join or Abort are swallowed. Threads, OAuth and logger flags are then
        /// turned off, and the log system is shut down last so the final entry is still written.
        /// </summary>
        protected override void OnStop()
        {
            Internal.ShutdownProgress = true;
            Running = false;

            if (FullStarting)
            {
                if (!StartIsend)
                {
                    try
                    {
                        if (!_FRunThread.Join(3000))
                        {
                            _FRunThread.Abort();
                        }
                    }
                    catch { }
                }

                // Cleared before the join so the worker leaves its loop after its current sleep.
                // When the worker itself stops the service, it is not joined or aborted.
                WorkerRunning = false;
                if (_Worker != null && _Worker != Thread.CurrentThread)
                {
                    try
                    {
                        if (!_Worker.Join(3000))
                        {
                            _Worker.Abort();
                        }
                    }
                    catch { }
                }
                
                Internal.ThreadsActive = false;

            }

            Internal.ThreadsActive = false;
            Internal.IOAuth.Shutdown();
            Logger.ThreadsActive = false;

            Internal.LogDebugMessage("OnStop End.",true);

            LogManager.ShutDownLogSystem();

            Internal.DebugRun = false;
        }


        /// <summary>
        /// Disposes the designer container when called from Dispose, then lets ServiceBase release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container that Dispose releases and sets the ServiceName reported
        /// by ServiceBase.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "syrotor202App";
        }
    }
}
