// Stand-in for the OAuth API (iooauth/) and the FileManager API (ioapi/FileManager/), whose servers
// can't be had here. It serves both on one loopback prefix, keeps its tokens in memory, takes its
// users from <data>/users.json and keeps the files in <data>/inbox and <data>/outbox.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using syrotor.api.poauth.defination;
using FmFile = syrotor.api.filemanager.defination.File;
using FmConfig = syrotor.api.filemanager.defination.Config;
using FmConfigVehicle = syrotor.api.filemanager.defination.ConfigVehicle;
using FmPullResponse = syrotor.api.filemanager.defination.PullResponse;
using FmPushResponse = syrotor.api.filemanager.defination.PushResponse;
using FmState = syrotor.api.filemanager.defination.State;

namespace ApiStandIn
{
    /// <summary>One line of users.json.</summary>
    public class User
    {
        public string username { get; set; }
        /// <summary>The string the client sends: the lower-case MD5 hex of the password.</summary>
        public string password { get; set; }
        public uint mno { get; set; }
        public uint uidnumber { get; set; }
        public Name name { get; set; }
        public string mail { get; set; }
        public bool admin { get; set; }
        public List<string> rights { get; set; }
        public Dictionary<string, string> handler { get; set; }
        public List<FmConfigVehicle> vehicle { get; set; }
        public List<InternalClient> client { get; set; }
    }

    class Session
    {
        public User User;
        public bool Admin;
        public DateTime AccessValidTo;
        public DateTime RefreshValidTo;
    }

    public class Server
    {
        /// <summary>Lifetimes in seconds that login and refresh hand out.</summary>
        public int AccessLifetime = 3600;
        public int RefreshLifetime = 86400;

        readonly HttpListener listener = new HttpListener();
        readonly string dataFolder;
        readonly Dictionary<string, Session> accessTokens = new Dictionary<string, Session>();
        readonly Dictionary<string, Session> refreshTokens = new Dictionary<string, Session>();

        public Server(string prefix, string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                lock (accessTokens)
                    Handle(context);
            }
            catch (Exception ex)
            {
                Answer(context, 500, new { exception = ex.Message });
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string resource = path.TrimEnd('/');
            resource = resource.Substring(resource.LastIndexOf('/') + 1);

            if (path.Contains("/iooauth/"))
            {
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                Answer(context, OAuth(resource, form, out object oauthResult), oauthResult);
            }
            else if (path.Contains("/ioapi/filemanager/"))
            {
                NameValueCollection query = context.Request.QueryString;
                Answer(context, FileManager(resource, query, body, out object fmResult), fmResult);
            }
            else
            {
                Answer(context, 404, null);
            }
        }

        #region OAuth

        int OAuth(string resource, NameValueCollection form, out object result)
        {
            result = null;
            Session session;
            switch (resource)
            {
                case "login":
                case "acp_login":
                    bool admin = resource == "acp_login";
                    User user = LoadUsers().FirstOrDefault(u => u.username == form["username"] && u.password == form["password"]
                        && (string.IsNullOrEmpty(form["mno"]) || form["mno"] == u.mno.ToString()));
                    if (user == null || (admin && !user.admin)) return 401;
                    result = NewTokens(new Session { User = user, Admin = admin });
                    return 200;
                case "refresh":
                case "acp_refresh":
                    string refresh = form["refresh_token"] ?? "";
                    if (!refreshTokens.TryGetValue(refresh, out session) || session.RefreshValidTo < DateTime.UtcNow || session.Admin != (resource == "acp_refresh"))
                        return 401;
                    refreshTokens.Remove(refresh);
                    foreach (var old in accessTokens.Where(t => t.Value == session).ToList()) accessTokens.Remove(old.Key);
                    LoginResponse tokens = NewTokens(session);
                    result = new RefreshResponse { access_token = tokens.access_token, refresh_token = tokens.refresh_token, acc_expires_in = tokens.acc_expires_in, ref_expires_in = tokens.ref_expires_in };
                    return 200;
                case "getuserdata":
                case "gettokendata":
                    if ((session = FindSession(form["access_token"], false)) == null) return 401;
                    List<InternalClient> clients = ClientsFor(session.User, form["softwareid"]);
                    if (resource == "getuserdata" && form["extend"] == "1")
                    {
                        result = new InternalDataResponse
                        {
                            uid = session.User.username, uidnumber = session.User.uidnumber, mail = session.User.mail, name = session.User.name,
                            client = clients, clientid = clients.Select(c => c.id).ToList(), access_token = TokenOf(session),
                            features = session.User.rights
                        };
                        return 200;
                    }
                    bool withClients = resource == "getuserdata" || form["extraClientInfo"] == "1";
                    result = new DataResponse
                    {
                        uid = session.User.username, uidnumber = session.User.uidnumber, mail = session.User.mail, name = session.User.name,
                        client = withClients ? clients.Select(c => new Client { id = c.id, nr = c.nr, name = c.name, alias = c.alias, address = c.address, refno = c.refno, level = c.level, software = c.software }).ToList() : null,
                        clientid = clients.Select(c => c.id).ToList(), access_token = TokenOf(session)
                    };
                    return 200;
                case "acp_getuserdata":
                    if ((session = FindSession(form["access_token"], true)) == null) return 401;
                    User adminUser = session.User;
                    result = new AdminUserDataResponse
                    {
                        uid = adminUser.username, uidnumber = adminUser.uidnumber, mail = adminUser.mail, access_token = TokenOf(session),
                        name = adminUser.name == null ? null : (adminUser.name.givenname + " " + adminUser.name.surname).Trim(),
                        isadmin = 1, haveanyrights = adminUser.rights != null && adminUser.rights.Count > 0 ? 1 : 0, rights = adminUser.rights,
                        clientid = (adminUser.client ?? new List<InternalClient>()).Select(c => c.id).ToList()
                    };
                    return 200;
            }
            return 404;
        }

        LoginResponse NewTokens(Session session)
        {
            var response = new LoginResponse { access_token = NewToken(), refresh_token = NewToken(), acc_expires_in = AccessLifetime, ref_expires_in = RefreshLifetime };
            session.AccessValidTo = DateTime.UtcNow.AddSeconds(AccessLifetime);
            session.RefreshValidTo = DateTime.UtcNow.AddSeconds(RefreshLifetime);
            accessTokens[response.access_token] = session;
            refreshTokens[response.refresh_token] = session;
            return response;
        }

        static string NewToken()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        Session FindSession(string accessToken, bool admin)
        {
            if (accessToken == null || !accessTokens.TryGetValue(accessToken, out Session session)) return null;
            if (session.AccessValidTo < DateTime.UtcNow || (admin && !session.Admin)) return null;
            return session;
        }

        static Token TokenOf(Session session)
        {
            return new Token { expires_in = (int)Math.Max(0, (session.AccessValidTo - DateTime.UtcNow).TotalSeconds) };
        }

        static List<InternalClient> ClientsFor(User user, string softwareid)
        {
            return (user.client ?? new List<InternalClient>())
                .Where(c => string.IsNullOrWhiteSpace(softwareid) || (c.software != null && c.software.Any(s => s.uid == softwareid)))
                .ToList();
        }

        List<User> LoadUsers()
        {
            return JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(dataFolder, "users.json")));
        }

        #endregion

        #region FileManager

        int FileManager(string resource, NameValueCollection query, string body, out object result)
        {
            result = null;
            Session session = FindSession(query["access_token"], query["adminrequest"] == "1");
            if (session == null) return 401;
            User user = session.User;
            var handlers = user.handler ?? new Dictionary<string, string>();
            if (resource == "config")
            {
                result = new FmConfig { availablehandler = handlers, availablevehicle = user.vehicle };
                return 200;
            }

            string handler = query["handler"] ?? "";
            if (!handlers.ContainsKey(handler)) return 403;
            if (resource == "push")
            {
                var push = new FmPushResponse { states = new List<FmState>(), state = 1 };
                string inbox = Path.Combine(dataFolder, "inbox", user.mno.ToString(), handler);
                foreach (FmFile file in JsonConvert.DeserializeObject<List<FmFile>>(body) ?? new List<FmFile>())
                {
                    var state = new FmState { name = file.name };
                    string target = Path.GetFullPath(Path.Combine(inbox, file.folder ?? "", file.name ?? ""));
                    if (file.data == null || file.data.Length == 0)
                    {
                        state.state = 2;
                        state.message = "no data";
                    }
                    else if (string.IsNullOrWhiteSpace(file.name) || !target.StartsWith(Path.GetFullPath(inbox) + Path.DirectorySeparatorChar))
                    {
                        state.state = 3;
                        state.message = "bad name or folder";
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.WriteAllBytes(target, file.data);
                        state.state = 1;
                        state.message = "stored";
                    }
                    push.states.Add(state);
                }
                result = push;
                return 200;
            }
            if (resource == "pull")
            {
                // The pull key (id 1) is the last write time (UTC ticks) of the newest file delivered so far.
                var keys = JsonConvert.DeserializeObject<Dictionary<int, string>>(string.IsNullOrWhiteSpace(body) ? "{}" : body) ?? new Dictionary<int, string>();
                long after = keys.TryGetValue(1, out string key) && long.TryParse(key, out long ticks) ? ticks : 0;
                string outbox = Path.Combine(dataFolder, "outbox", user.mno.ToString(), handler);
                var files = Directory.Exists(outbox)
                    ? new DirectoryInfo(outbox).GetFiles("*", SearchOption.AllDirectories).Where(f => f.LastWriteTimeUtc.Ticks > after).OrderBy(f => f.LastWriteTimeUtc).ToList()
                    : new List<FileInfo>();
                if (files.Count == 0) return 204;
                result = new FmPullResponse
                {
                    files = files.Select(f => new FmFile
                    {
                        name = f.Name,
                        folder = f.DirectoryName.Length > outbox.Length ? f.DirectoryName.Substring(outbox.Length + 1).Replace('\\', '/') : null,
                        data = File.ReadAllBytes(f.FullName),
                        created = f.LastWriteTimeUtc
                    }).ToList(),
                    pulllist = new Dictionary<int, string> { { 1, files.Max(f => f.LastWriteTimeUtc.Ticks).ToString() } }
                };
                return 200;
            }
            return 404;
        }

        #endregion

        static void Answer(HttpListenerContext context, int status, object result)
        {
            context.Response.StatusCode = status;
            if (result != null)
            {
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = json.Length;
                context.Response.OutputStream.Write(json, 0, json.Length);
            }
            context.Response.Close();
        }
    }
}
