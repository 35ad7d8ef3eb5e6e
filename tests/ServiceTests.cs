/*
 * Runs the JalviRia service end to end against StandIn servers. ServiceSetup writes a temp folder
 * with an ini naming the endpoints and an app config, sets the static Internal state that the
 * service reads, and creates the app. Tests call DoOnStart and then poll the log files or marker
 * files through WaitFor until the background work is seen. After that they check the in and out
 * folders and the StandIn Data folder. Since Internal and configload hold static state, these
 * tests run in one collection with parallelization turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JalviRia;
using Xunit;

namespace Tests
{
    /// <summary>A data folder, an ini pointing at the stand-in and an app config, as the service reads them.</summary>
    public sealed class ServiceSetup : IDisposable
    {
        /// <summary>
        /// Each setup owns its StandIn, unlike ApiClientTests, which shares one across its tests.
        /// </summary>
        public readonly StandIn StandIn = new StandIn();
        /// <summary>
        /// The GUID in the name keeps each run's folder apart from any other, and Dispose deletes
        /// it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "jalviria-" + Guid.NewGuid().ToString("N"));
        public string In => Path.Combine(Root, "in");
        public string Out => Path.Combine(Root, "out");
        public string Logs => Path.Combine(Root, "log");
        public string AppConfig => Path.Combine(Root, "data", "config", "app.cfg");
        internal syrotor202App App;

        public ServiceSetup(string config = null)
        {
            Directory.CreateDirectory(In);
            Directory.CreateDirectory(Out);
            Directory.CreateDirectory(Path.GetDirectoryName(AppConfig));
            // APPDATAPATH ends with a separator and points at Root/data, the folder under which
            // AppConfig lies at config/app.cfg.
            File.WriteAllText(Path.Combine(Root, "JalviRia.ini"), "[SERVICE]\nOAUTHENDPOINT=" + StandIn.OAuth + "\nSOCKETENDPOINT=" + StandIn.FileManager
                + "\nAPPDATAPATH=" + Path.Combine(Root, "data") + Path.DirectorySeparatorChar + "\n");
            // A given config string replaces the whole default. The default maps S1 to Out and S2
            // to In, logs into Logs, and signs in as demo with number 1001 and handler csv.
            File.WriteAllText(AppConfig, config ?? "S1=" + Out + "\nS2=" + In + "\nENABLELOG=1\nLOGPATH=" + Logs + "\nLOGLEVEL=6\nINTERVALL=0\nI1=10\n"
                + "USER=demo\nPASSWORD=fe9d483299598c8a8a7727714d57daa4\nMNO=1001\nHANDLER=csv\nHANDLERNAME=CSV-Austausch\n");
            // Internal is static, so each setup overwrites what an earlier test left there.
            // ThreadsActive is set back to true because a stopped service leaves it false, as
            // UnknownHandlerAmongSeveralStopsTheService shows.
            Internal.SConfigurator = new JalviRia.Service.SConfigurator { inifile = Path.Combine(Root, "JalviRia.ini") };
            Internal.IOAuth = new JalviRia.Service.OAuthManager();
            Internal.ThreadsActive = true;
            App = new syrotor202App();
        }

        /// <summary>
        /// Moves the write time one minute back. RunPushesSettledFilesPullsOutboxAndLogs shows that
        /// such a file is pushed and removed, while a file written just now stays in the folder.
        /// </summary>
        public string Settled(string name, string text)
        {
            string path = Path.Combine(In, name);
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-1));
            return path;
        }

        public string Log()
        {
            // Joins all .log files into one string. An IOException, including a log folder that
            // does not exist yet, yields "", so WaitFor keeps polling.
            try { return string.Concat(Directory.GetFiles(Logs, "*.log").Select(ReadShared)); }
            catch (IOException) { return ""; }
        }

        /// <summary>
        /// Reads a file that the service may be writing meanwhile: Mono refuses a writer of the same process while a
        /// reader shares only reading (as File.ReadAllText does), and the service's thread would end on that error.
        /// </summary>
        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 150 times at 100 ms, about 15 seconds in all, then asserts once more so
            // that a timeout fails the test.
            for (int i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // The app is stopped first, so its threads are done with the servers and the folder
            // before those are removed. An IOException while deleting is ignored.
            App.DoOnStop();
            StandIn.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Every class marked with Collection("program") runs here, one test at a time, because they
    /// share static service state.
    /// </summary>
    [CollectionDefinition("program", DisableParallelization = true)]
    public class ProgramCollection { }

    [Collection("program")]
    public class ServiceTests
    {
        [Fact]
        public void RunPushesSettledFilesPullsOutboxAndLogs()
        {
            using (var setup = new ServiceSetup())
            {
                // The backdated lieferung.txt must reach the inbox and vanish from In, while
                // fresh.txt must stay. The outbox file must arrive in Out under the same
                // subfolder.
                string settled = setup.Settled("lieferung.txt", "L1");
                string fresh = Path.Combine(setup.In, "fresh.txt");
                File.WriteAllText(fresh, "still written");
                string outbox = Path.Combine(setup.StandIn.Data, "outbox", "1001", "csv", "2026");
                Directory.CreateDirectory(outbox);
                File.WriteAllText(Path.Combine(outbox, "auftrag.csv"), "A1");

                setup.App.DoOnStart(new string[0]);
                string lastKeys = Path.Combine(setup.Root, "data", "last", "lastKeys.file");
                // ReadShared is used because the service may still hold lastKeys.file open. It
                // must start with "1," after one pulled file, and lastfw.file must record
                // "1001;csv".
                ServiceSetup.WaitFor(() => File.Exists(lastKeys) && ServiceSetup.ReadShared(lastKeys) != "");

                Assert.False(File.Exists(settled));
                Assert.True(File.Exists(fresh));
                Assert.Equal("L1", File.ReadAllText(Path.Combine(setup.StandIn.Data, "inbox", "1001", "csv", "lieferung.txt")));
                Assert.Equal("A1", File.ReadAllText(Path.Combine(setup.Out, "2026", "auftrag.csv")));
                Assert.StartsWith("1,", ServiceSetup.ReadShared(lastKeys));
                Assert.Equal("1001;csv", File.ReadAllText(Path.Combine(setup.Root, "data", "last", "lastfw.file")));
                string log = setup.Log();
                Assert.Contains("BEGIN SERVICE START", log);
                Assert.Contains("authorized: Muster, Max", log);
                Assert.Contains("Write recived file auftrag.csv successfully.", log);
            }
        }

        [Theory]
        [InlineData("none", "Configuration is not OK. Break Loading")]
        [InlineData("MNO=\n", "no login details")]
        [InlineData("S2=/nonexistent/in\n", "cant find in and out directory")]
        public void OnStartRefuses(string change, string message)
        {
            using (var setup = new ServiceSetup())
            {
                // "none" deletes the app config, and the other cases append a line that sets the
                // given key anew. DoOnStart must then throw with a message naming the problem.
                if (change == "none") File.Delete(setup.AppConfig);
                else File.AppendAllText(setup.AppConfig, change);
                var ex = Assert.ThrowsAny<Exception>(() => setup.App.DoOnStart(new string[0]));
                Assert.Contains(message, ex.Message);
            }
        }

        [Fact]
        public void UnknownHandlerAdoptsTheOneTheServerOffers()
        {
            using (var setup = new ServiceSetup())
            {
                // The configured handler "old" is not one the server offers. With only csv on
                // offer, the service takes it over and writes a new config, which getappCFG
                // reloads into opt_fw and opt_fwn.
                File.AppendAllText(setup.AppConfig, "HANDLER=old\nHANDLERNAME=Alt\n");
                setup.App.DoOnStart(new string[0]);
                ServiceSetup.WaitFor(() => setup.Log().Contains("new configuration written."));
                Assert.True(configload.getappCFG());
                Assert.Equal("csv", configload.opt_fw);
                Assert.Equal("CSV-Austausch", configload.opt_fwn);
                // The pull keys of the first start belong to the adopted handler.
                Assert.Equal("1001;csv", File.ReadAllText(Path.Combine(setup.Root, "data", "last", "lastfw.file")));
            }
        }

        [Fact]
        public void UnknownHandlerAmongSeveralStopsTheService()
        {
            using (var setup = new ServiceSetup())
            {
                string users = Path.Combine(setup.StandIn.Data, "users.json");
                // Adds a second handler to the StandIn's users.json. With two on offer and an
                // unknown configured handler, the service stops itself and leaves ThreadsActive
                // false.
                File.WriteAllText(users, File.ReadAllText(users).Replace("{ \"csv\": \"CSV-Austausch\" }", "{ \"csv\": \"CSV-Austausch\", \"xml\": \"XML\" }"));
                File.AppendAllText(setup.AppConfig, "HANDLER=old\n");
                setup.App.DoOnStart(new string[0]);
                ServiceSetup.WaitFor(() => setup.Log().Contains("Cant find filemode, shutdown application!"));
                // The worker's own stop runs OnStop to its end.
                ServiceSetup.WaitFor(() => setup.Log().Contains("OnStop End."));
                Assert.False(Internal.ThreadsActive);
            }
        }

        [Fact]
        public void OnScreenLogQueueKeepsTheLinesOfSeveralThreads()
        {
            // With ClientUIDebug on, each WriteMsg line lands in TLogQueue. Four threads writing
            // 20000 lines each must leave exactly 80000 entries, with none lost. The finally block
            // resets the flag and empties the static queue for other tests.
            Internal.ClientUIDebug = true;
            try
            {
                var writers = Enumerable.Range(0, 4).Select(t => new Thread(() =>
                {
                    for (int i = 0; i < 20000; i++) Internal.WriteMsg("line " + i, t);
                })).ToList();
                writers.ForEach(w => w.Start());
                writers.ForEach(w => w.Join());
                Assert.Equal(80000, Internal.TLogQueue.Count);
            }
            finally
            {
                Internal.ClientUIDebug = false;
                Internal.TLogQueue.Clear();
            }
        }

        [Fact]
        public void UnauthorizedFromFileManagerResetsTheSignIn()
        {
            using (var setup = new ServiceSetup())
            {
                // The outbox file makes the first cycle log "SetLastKeys: 1,", which marks a
                // finished round before the restart. After Restart the service's token must draw
                // Unauthorized, the sign-in must be reset, and a newly settled file must still be
                // waiting 1.5 seconds later.
                Directory.CreateDirectory(Path.Combine(setup.StandIn.Data, "outbox", "1001", "csv"));
                File.WriteAllText(Path.Combine(setup.StandIn.Data, "outbox", "1001", "csv", "a.csv"), "A");
                setup.App.DoOnStart(new string[0]);
                ServiceSetup.WaitFor(() => setup.Log().Contains("SetLastKeys: 1,"));
                setup.StandIn.Restart();
                string waiting = setup.Settled("later.txt", "L2");
                ServiceSetup.WaitFor(() => setup.Log().Contains("(Unauthorized)"));
                ServiceSetup.WaitFor(() => setup.Log().Contains("OnOAuthAccessToken []"));
                Thread.Sleep(1500);
                Assert.True(File.Exists(waiting));
            }
        }

        [Fact]
        public void GetPathInBaseRefusesAPathOutsideTheBase()
        {
            // GetPathInBase is private and static, so reflection calls it. A relative path inside
            // the root is joined to it. "../" and "sub/../../base2/x" must throw IOException,
            // which Invoke wraps in TargetInvocationException. The second case leads to a sibling
            // whose name starts with "base", a case a plain string-prefix check would let through.
            var method = typeof(syrotor202App).GetMethod("GetPathInBase", BindingFlags.NonPublic | BindingFlags.Static);
            string root = Path.Combine(Path.GetTempPath(), "base");
            Assert.Equal(Path.Combine(root, "sub", "a.txt"), method.Invoke(null, new object[] { root, "sub/a.txt" }));
            var ex = Assert.Throws<TargetInvocationException>(() => method.Invoke(null, new object[] { root, "../" }));
            Assert.IsType<IOException>(ex.InnerException);
            Assert.Throws<TargetInvocationException>(() => method.Invoke(null, new object[] { root, "sub/../../base2/x" }));
        }
    }
}
