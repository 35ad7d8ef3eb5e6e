/*
 * Exercises the OAuth and file manager API clients against the servers that the shared StandIn
 * fixture provides. It covers logins, token refresh, user data lookups, config, push and pull of
 * files, error states and debug logging. Each test builds its clients from the fixture's OAuth and
 * FileManager URLs, and most first get an access token through Token(). Asynchronous calls are
 * bridged to plain asserts by Await, which blocks until an event handler passes its result on. The
 * push and pull tests look into the fixture's Data folder directly, so they depend on its inbox
 * and outbox layout by number and handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using FileManagerClient = syrotor.api.filemanager.Client;
using FmFile = syrotor.api.filemanager.defination.File;
using OAuthClient = syrotor.api.poauth.Client;

namespace Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one StandIn for the whole class and hand it to every test,
    /// so files written into its Data folder by one test are still there for later ones.
    /// </summary>
    public class ApiClientTests : IClassFixture<StandIn>
    {
        const string DemoPassword = "fe9d483299598c8a8a7727714d57daa4"; // MD5 of "demo"
        const string AdminPassword = "21116c86a1014b6bfdd29734201ca434"; // MD5 of "admin"
        readonly StandIn standIn;
        readonly OAuthClient oauth;

        public ApiClientTests(StandIn standIn)
        {
            this.standIn = standIn;
            // No base credentials are given and the flag is false, so these requests carry no
            // Authorization header, as BasicAuthOnlyWithBaseAuth checks for the same setup.
            oauth = new OAuthClient(standIn.OAuth, null, null, false);
        }

        /// <summary>
        /// Logs in as demo with 1001, the number under which the fixture keeps the inbox and outbox
        /// folders used below, and returns only the access token.
        /// </summary>
        string Token() => oauth.Login("demo", DemoPassword, 1001).Data.access_token;

        /// <summary>
        /// Runs subscribe with a callback that stores the result and sets the event, then waits at
        /// most 10 seconds. If the callback never fires, the assert fails instead of leaving the
        /// test hanging. Callers attach their event handler before starting the async call, so even
        /// a very fast reply is caught.
        /// </summary>
        static T Await<T>(Action<Action<T>> subscribe) where T : class
        {
            T result = null;
            var done = new ManualResetEventSlim();
            subscribe(r => { result = r; done.Set(); });
            Assert.True(done.Wait(10000));
            return result;
        }

        [Fact]
        public void LoginAnswersTokensAndRefusesWrongPassword()
        {
            // A good login must give an access token and a refresh token that differ, with an
            // access lifetime of 3600 seconds. A wrong password and the number 999 must both come
            // back as Unauthorized rather than as an exception.
            var login = oauth.Login("demo", DemoPassword, 1001, 0, true);
            Assert.Equal(HttpStatusCode.OK, login.State);
            Assert.False(string.IsNullOrEmpty(login.Data.access_token));
            Assert.NotEqual(login.Data.access_token, login.Data.refresh_token);
            Assert.Equal(3600, login.Data.acc_expires_in);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.Login("demo", "wrong").State);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.Login("demo", DemoPassword, 999).State);
        }

        [Fact]
        public void LoginAsyncRaisesLoginEvent()
        {
            // The handler is attached before LoginAsync starts, and the event delivers the same
            // LoginResponse type that the synchronous Login returns.
            var result = Await<OAuthClient.LoginResponse>(set => { oauth.LoginEvent += r => set(r); oauth.LoginAsync("demo", DemoPassword, 1001); });
            Assert.Equal(HttpStatusCode.OK, result.State);
            Assert.NotNull(result.Data.access_token);
        }

        [Fact]
        public void RefreshReplacesTheTokensOnce()
        {
            // Refresh rotates the pair. The new access token works, while the old access token and
            // the old refresh token are both refused afterwards, so a refresh token serves only
            // once.
            var login = oauth.Login("demo", DemoPassword);
            var refresh = oauth.Refresh(login.Data.refresh_token);
            Assert.Equal(HttpStatusCode.OK, refresh.State);
            Assert.NotEqual(login.Data.access_token, refresh.Data.access_token);
            Assert.Equal(HttpStatusCode.OK, oauth.GetUserdata(refresh.Data.access_token).State);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.GetUserdata(login.Data.access_token).State);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.Refresh(login.Data.refresh_token).State);
        }

        [Fact]
        public void GetExtendUserdataAndItsEvent()
        {
            string token = Token();
            // The extended data holds nested objects, such as name and a client list. The values
            // checked here are the ones the fixture keeps for demo.
            var data = oauth.GetExtendUserdata(token);
            Assert.Equal(HttpStatusCode.OK, data.State);
            Assert.Equal("Muster", data.Data.name.surname);
            Assert.Equal(7u, data.Data.client[0].id);

            // This uses the same subscribe-then-call pattern as LoginAsyncRaisesLoginEvent, here
            // for GetExtendUserdataAsync and its event.
            var async = Await<OAuthClient.ExtendDataResponse>(set => { oauth.GetExtendUserdataEvent += r => set(r); oauth.GetExtendUserdataAsync(token); });
            Assert.Equal("demo@example.com", async.Data.mail);
        }

        [Fact]
        public void GetUserdataAndAsInternal()
        {
            string token = Token();
            // The second argument filters the client list. "jalviria" leaves exactly one client
            // and "other" leaves none, while the user's own fields stay filled in both cases.
            var data = oauth.GetUserdata(token, "jalviria");
            Assert.Equal(42u, data.Data.uidnumber);
            Assert.Single(data.Data.client);
            Assert.Empty(oauth.GetUserdata(token, "other").Data.client);
            var intern = oauth.GetUserdataAsInternal(token);
            Assert.Equal(HttpStatusCode.OK, intern.State);
            Assert.Equal("Muster Spedition", intern.Data.client[0].name);
        }

        [Fact]
        public void GetTokendataSendsClientsOnlyOnRequest()
        {
            string token = Token();
            // Without the third argument, client stays null, and passing true adds the client
            // list. expires_in counts down from 3600, so the range 3500 to 3600 allows for the
            // time since the login in Token().
            var plain = oauth.GetTokendata(token);
            Assert.Equal("demo", plain.Data.uid);
            Assert.Null(plain.Data.client);
            Assert.Single(oauth.GetTokendata(token, null, true).Data.client);
            Assert.InRange(plain.Data.access_token.expires_in, 3500, 3600);
        }

        [Fact]
        public void AdminLoginRefreshAndUserdata()
        {
            // AdminLogin accepts only the admin account. Its refresh token is refused by the plain
            // Refresh and needs AdminRefresh, and a user token is refused by GetAdminUserdata.
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.AdminLogin("demo", DemoPassword).State);
            var login = oauth.AdminLogin("admin", AdminPassword);
            Assert.Equal(HttpStatusCode.OK, login.State);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.Refresh(login.Data.refresh_token).State);
            var refresh = oauth.AdminRefresh(login.Data.refresh_token);
            Assert.Equal(HttpStatusCode.OK, refresh.State);
            var admin = oauth.GetAdminUserdata(refresh.Data.access_token);
            Assert.Equal(1, admin.Data.isadmin);
            Assert.Contains("filemanager.*", admin.Data.rights);
            Assert.Equal(HttpStatusCode.Unauthorized, oauth.GetAdminUserdata(Token()).State);
        }

        [Fact]
        public void DataContentHoldsTheBodyOnlyOnOk()
        {
            // The DataContent variants return the raw JSON body as a string. On a non-OK state
            // both Content and RawBytes stay null, and the file manager's variant behaves the same
            // for the unknown token "bad".
            var ok = oauth.LoginDataContent("demo", DemoPassword);
            Assert.Equal(HttpStatusCode.OK, ok.State);
            Assert.Contains("\"access_token\"", ok.Content);
            var refused = oauth.LoginDataContent("demo", "wrong");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.State);
            Assert.Null(refused.Content);
            Assert.Null(refused.RawBytes);
            var fm = new FileManagerClient(standIn.FileManager).GetConfigDataContent("bad", false, false, 0, 0, null, 0);
            Assert.Equal(HttpStatusCode.Unauthorized, fm.State);
            Assert.Null(fm.Content);
        }

        [Fact]
        public void GetConfigListsTheUsersHandlers()
        {
            var fm = new FileManagerClient(standIn.FileManager);
            // availablehandler maps a handler key to its display name. "csv" is the handler that
            // the push and pull tests use.
            var config = fm.GetConfig(Token());
            Assert.Equal(HttpStatusCode.OK, config.State);
            Assert.Equal("CSV-Austausch", config.Data.availablehandler["csv"]);
            Assert.Equal("R-100", config.Data.availablevehicle[0].refno);
            // A refused call leaves Data null, so callers must check State before they read Data.
            var refused = fm.GetConfig("unknown", false, false, 0, 1001);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.State);
            Assert.Null(refused.Data);
        }

        [Fact]
        public void PushStoresFilesAndReportsEachState()
        {
            var fm = new FileManagerClient(standIn.FileManager);
            // The second file carries no data. The server is expected to store the first file with
            // state 1 and report another state for the empty one, and states holds one entry per
            // file name.
            var files = new List<FmFile>
            {
                new FmFile { name = "a.txt", folder = "sub", data = new byte[] { 65, 66 }, created = DateTime.UtcNow },
                new FmFile { name = "empty.txt" }
            };
            var push = fm.Push(Token(), false, false, 0, 1001, "csv", 0, files);
            Assert.Equal(HttpStatusCode.OK, push.State);
            Assert.Equal(1, push.Data.states.Find(s => s.name == "a.txt").state);
            Assert.NotEqual(1, push.Data.states.Find(s => s.name == "empty.txt").state);
            // A pushed file lands under inbox/<number>/<handler>/<folder>/<name> in the fixture's
            // Data folder.
            Assert.Equal("AB", File.ReadAllText(Path.Combine(standIn.Data, "inbox", "1001", "csv", "sub", "a.txt")));
            // Pushing to "other", a handler the user does not have, gives Forbidden instead of OK.
            Assert.Equal(HttpStatusCode.Forbidden, fm.Push(Token(), false, false, 0, 1001, "other", 0, files).State);
        }

        [Fact]
        public void PullDeliversEachOutboxFileOnce()
        {
            // The outbox file is placed in subfolder x, which comes back as the folder field of
            // the delivered file.
            string outbox = Path.Combine(standIn.Data, "outbox", "1001", "csv");
            Directory.CreateDirectory(Path.Combine(outbox, "x"));
            File.WriteAllText(Path.Combine(outbox, "x", "one.csv"), "1");
            var fm = new FileManagerClient(standIn.FileManager);
            string token = Token();

            // An empty dictionary asks for everything. The pulllist from that answer is sent back
            // next time, and the same file is then not delivered again, so the answer is
            // NoContent.
            var first = fm.Pull(token, false, false, 0, 1001, "csv", 0, new Dictionary<int, string>());
            Assert.Equal(HttpStatusCode.OK, first.State);
            var file = Assert.Single(first.Data.files);
            Assert.Equal("x", file.folder);
            Assert.Equal("one.csv", file.name);
            Assert.Equal(HttpStatusCode.NoContent, fm.Pull(token, false, false, 0, 1001, "csv", 0, first.Data.pulllist).State);

            // The pause gives the new file a write time apart from the first one. Sending the old
            // pull list again then returns only two.csv.
            Thread.Sleep(20);
            File.WriteAllText(Path.Combine(outbox, "two.csv"), "2");
            var next = fm.Pull(token, false, false, 0, 1001, "csv", 0, first.Data.pulllist);
            Assert.Equal("two.csv", Assert.Single(next.Data.files).name);
        }

        [Fact]
        public void UnreachableServerGivesAStateWithoutThrow()
        {
            // Nothing answers at this loopback port, and the timeout is 2000 ms. Both clients must
            // report state 0 with null content or data instead of throwing.
            var oauthDown = new OAuthClient("http://127.0.0.1:9/iooauth/", null, null, false, 2000);
            Assert.Equal((HttpStatusCode)0, oauthDown.Login("demo", DemoPassword).State);
            Assert.Null(oauthDown.LoginDataContent("demo", DemoPassword).Content);
            var fmDown = new FileManagerClient("http://127.0.0.1:9/ioapi/FileManager/", null, null, false, 2000);
            var config = fmDown.GetConfig("t");
            Assert.Equal((HttpStatusCode)0, config.State);
            Assert.Null(config.Data);

            // A transport error that RestSharp throws comes back the same way, with its message, also when logged.
            oauthDown.RestClient.ThrowOnAnyError = fmDown.RestClient.ThrowOnAnyError = true;
            // With ThrowOnAnyError and request logging both on, each failure must still come back
            // as state 0, with ExceptionMessage set. This holds for both clients and for both the
            // typed and the DataContent calls.
            oauthDown.DebugRequestLog = fmDown.DebugRequestLog = true;
            Assert.NotNull(oauthDown.Login("demo", DemoPassword).ExceptionMessage);
            Assert.Equal((HttpStatusCode)0, oauthDown.LoginDataContent("demo", DemoPassword).State);
            Assert.NotNull(fmDown.GetConfig("t").ExceptionMessage);
            Assert.Equal((HttpStatusCode)0, fmDown.GetConfigDataContent("t", false, false, 0, 0, null, 0).State);
        }

        [Fact]
        public void OkBodyThatIsNoJsonIsAFailedCall()
        {
            // Starts a local HttpListener on a free prefix that answers every request with status
            // 200 and an HTML body.
            string prefix = StandIn.FreePrefix();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The loop ends when listener.Close in the finally block makes GetContext throw.
            // IsBackground keeps the thread from holding the test process open.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        context.Response.ContentType = "text/html";
                        var body = System.Text.Encoding.UTF8.GetBytes("<html>maintenance</html>");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // closed
            }) { IsBackground = true }.Start();
            try
            {
                // The HTTP status is 200, but the body is not JSON, so both clients must report a
                // state other than OK, together with an exception message.
                var login = new OAuthClient(prefix, null, null, false).Login("demo", DemoPassword);
                Assert.NotEqual(HttpStatusCode.OK, login.State);
                Assert.NotNull(login.ExceptionMessage);
                var config = new FileManagerClient(prefix).GetConfig("t");
                Assert.NotEqual(HttpStatusCode.OK, config.State);
                Assert.NotNull(config.ExceptionMessage);
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void BasicAuthOnlyWithBaseAuth()
        {
            var lines = new List<string>();
            // The constructor with flag false and SetCredentials with false both leave the header
            // out. That gives three logged requests without Authorization. Only after
            // SetCredentials with true does the fourth logged request carry it.
            var client = new OAuthClient(standIn.OAuth, "user", "pass", false) { DebugRequestLog = true };
            client.LogRequestsEvent += lines.Add;
            client.Login("demo", DemoPassword);
            client.SetCredentials("user", "pass", false);
            client.Login("demo", DemoPassword);
            var fm = new FileManagerClient(standIn.FileManager, "user", "pass", false) { DebugRequestLog = true };
            fm.LogRequestsEvent += lines.Add;
            fm.GetConfig("t");
            Assert.Equal(3, lines.Count);
            Assert.All(lines, l => Assert.DoesNotContain("Authorization", l));

            client.SetCredentials("user", "pass", true);
            client.Login("demo", DemoPassword);
            Assert.Contains("\"Authorization\"", lines[3]);
        }

        [Fact]
        public void DebugLogMasksSecrets()
        {
            var lines = new List<string>();
            // Four requests are logged: login, refresh, user data and config. The password and
            // both token pairs must not appear anywhere in the log, and "***" shows that masking
            // took place.
            var client = new OAuthClient(standIn.OAuth, null, null, false) { DebugRequestLog = true };
            client.LogRequestsEvent += lines.Add;
            var login = client.Login("demo", DemoPassword);
            var refresh = client.Refresh(login.Data.refresh_token);
            client.GetUserdata(refresh.Data.access_token);
            var fm = new FileManagerClient(standIn.FileManager) { DebugRequestLog = true };
            fm.LogRequestsEvent += lines.Add;
            fm.GetConfig(refresh.Data.access_token);

            Assert.Equal(4, lines.Count);
            // Parameters, URI and the tokens of a response body are masked.
            string log = string.Join("\n", lines);
            Assert.DoesNotContain(DemoPassword, log);
            Assert.DoesNotContain(login.Data.access_token, log);
            Assert.DoesNotContain(login.Data.refresh_token, log);
            Assert.DoesNotContain(refresh.Data.access_token, log);
            Assert.DoesNotContain(refresh.Data.refresh_token, log);
            Assert.Contains("***", log);
        }
    }
}
