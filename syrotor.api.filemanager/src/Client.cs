/*
 * Wraps a RestSharp client for the file manager HTTP API. The constructor sets the base URL, the
 * timeout, the JSON handlers and optional basic authentication, and SetApplication stores headers
 * that are copied onto each request built afterward. Each public call (GetConfig, Pull, Push and
 * their DataContent variants) builds its request through _GetGenericFileManagerRequest, which adds
 * the query parameters. POST calls also go through _PostJsonGenericFileManagerRequest, which adds
 * a JSON body. The request then runs through one of the Execute methods, which turn thrown
 * exceptions into failed responses, stamp the shared static last-call time and, when
 * DebugRequestLog is set, emit a log line with the access token masked. The result is copied into
 * a small wrapper holding the HTTP status, the error text and either the parsed data or the raw
 * content.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using JsonSerializer = RestSharp.Serialization.Json.JsonSerializer;

namespace syrotor.api.filemanager
{

    public class Client
    {
        /// <summary>
        /// Signature of the log sink; the argument is one line of the form "Request: {json},
        /// Response: {json}".
        /// </summary>
        public delegate void LogRequestsHandler(string LogLine);
        /// <summary>
        /// Receives the debug line from each Execute method when DebugRequestLog is true. With no
        /// subscriber the same line goes to Trace.Write instead, so subscribing redirects the
        /// output rather than duplicating it.
        /// </summary>
        public event LogRequestsHandler LogRequestsEvent;

        /// <summary>
        /// Created once in the constructor from BaseUrl. SetCredentials later swaps only its
        /// Authenticator; its Timeout and JSON handlers stay as the constructor set them.
        /// </summary>
        public RestClient RestClient { get; private set; }

        /// <summary>
        /// When true, each call through the Execute methods serializes the request and response
        /// into one log line. The response part includes the full body and headers, while
        /// access_token and Authorization values are masked.
        /// </summary>
        public bool DebugRequestLog { get; set; }

        #region "Private Properties"

        /// <summary>
        /// Static, so shared by all Client instances in the process; each Execute method stamps it
        /// with the UTC time after the call returns or fails.
        /// </summary>
        private static DateTime? _lastCallTimeUtc;

        private static TimeSpan? _minCallInterval;

        /// <summary>
        /// Used by serializeObject for request bodies: null properties are left out, the output is
        /// indented, and members unknown to the target type are ignored when reading.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            Formatting = Newtonsoft.Json.Formatting.Indented,
            MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Used to parse 200 response bodies in Execute&lt;T&gt; and ExecuteNewtonsoft. It carries
        /// the same three settings as jsonSerializerSettings, and indenting has no effect when
        /// reading.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings MinimizedJsonSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            Formatting = Newtonsoft.Json.Formatting.Indented,
            MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Starts at 5000, but the constructor overwrites it with its DefaultTimeoutMs argument
        /// (60000 unless given). The value applied to calls is RestClient.Timeout.
        /// </summary>
        private int defaulttimeoutms = 5000;

        /// <summary>
        /// Execute a pre-built request using the configured HTTP transport.
        /// </summary>
        /// <param name="request">Prepared REST client request instance.</param>
        /// <param name="DeserialObject"></param>
        /// <returns>HTTP response returned by the RestSharp client.</returns>
        private IRestResponse ExecuteNewtonsoft<T>(IRestRequest request, out object DeserialObject)
        {
            // Variant of Execute<T> that returns the typed body through an out parameter as
            // object, so T needs no parameterless constructor. DeserialObject stays null unless
            // the status is 200 and the body parses.
            DeserialObject = null;
            IRestResponse result = null;

            try
            {
                // RestSharp returns HTTP error statuses such as 404 as a normal response, so these
                // arrive here without reaching the catch.
                result = RestClient.Execute(request);

                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {

                    // Only a 200 body is parsed; a 201 or 204, for example, leaves DeserialObject
                    // null even if it carries JSON. A parse error jumps to the catch, which keeps
                    // the received Content but resets the status.
                    DeserialObject = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(result.Content, this.MinimizedJsonSettings);
                }
            }
            catch (Exception ex)
            {
                // A call that throws, or an OK body that does not deserialize, is returned as a
                // failed call that carries the error.
                result = result ?? new RestResponse();
                // Status 0 marks the call as failed for callers that test State against OK, even
                // when the server answered 200 and only the parse failed.
                result.StatusCode = 0;
                result.ResponseStatus = ResponseStatus.Error;
                result.ErrorMessage = ex.Message;
                result.ErrorException = ex;
            }

            // Stamped after the catch, so failed calls also update the shared time.
            _lastCallTimeUtc = DateTime.UtcNow;
            if (DebugRequestLog)
            {
                // The request side of the log is rebuilt from the RestRequest: each parameter with
                // its type and masked value, plus the full URI with the access_token value
                // replaced.
                var JsonRequest = new
                {
                    Resource = request.Resource,
                    Parameters = from parameter in request.Parameters
                                 select new { Name = parameter.Name, Value = MaskSecretValue(parameter), Type = parameter.Type.ToString() },
                    Method = request.Method.ToString(),
                    RequestUri = MaskSecretUri(RestClient.BuildUri(request))
                };
                // The response side copies the status, body, headers and error text. Only the
                // response URI is masked; the body is logged as received.
                var JsonResponse = new
                {
                    StatusCode = result.StatusCode,
                    Content = result.Content,
                    Headers = result.Headers,
                    ResponseUri = MaskSecretUri(result.ResponseUri),
                    ErrorMessage = result.ErrorMessage
                };
                // With no handler, the line is written to Trace without a trailing newline.
                if (LogRequestsEvent != null)
                {
                    LogRequestsEvent.Invoke(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
                else
                {
                    System.Diagnostics.Trace.Write(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
            }
            return result;
        }
        /// <summary>
        /// Untyped execution used by the DataContent methods, with no body parsing, so the caller
        /// gets Content and RawBytes as received. A thrown exception yields a new response whose
        /// StatusCode keeps the enum default of 0.
        /// </summary>
        private IRestResponse Execute(IRestRequest request)
        {
            IRestResponse result = null;
            try
            {
                result = RestClient.Execute(request);
            }
            catch (Exception ex)
            {
                // A call that throws is returned as a failed call that carries the error.
                result = new RestResponse { ResponseStatus = ResponseStatus.Error, ErrorMessage = ex.Message, ErrorException = ex };
            }

            // Same timing and logging steps as ExecuteNewtonsoft, done after the catch so the log
            // reports the final, possibly error-filled, response.
            _lastCallTimeUtc = DateTime.UtcNow;
            if (DebugRequestLog)
            {
                var JsonRequest = new
                {
                    Resource = request.Resource,
                    Parameters = from parameter in request.Parameters
                                 select new { Name = parameter.Name, Value = MaskSecretValue(parameter), Type = parameter.Type.ToString() },
                    Method = request.Method.ToString(),
                    RequestUri = MaskSecretUri(RestClient.BuildUri(request))
                };
                var JsonResponse = new
                {
                    StatusCode = result.StatusCode,
                    Content = result.Content,
                    Headers = result.Headers,
                    ResponseUri = MaskSecretUri(result.ResponseUri),
                    ErrorMessage = result.ErrorMessage
                };
                if (LogRequestsEvent != null)
                {
                    LogRequestsEvent.Invoke(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
                else
                {
                    System.Diagnostics.Trace.Write(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
            }
            return result;
        }
        /// <summary>
        /// Typed execution used by GetConfig, Pull and Push; T must have a parameterless
        /// constructor, as the constraint requires.
        /// </summary>
        private IRestResponse<T> Execute<T>(IRestRequest request) where T : new()
        {
            IRestResponse<T> result = null;
            try
            {
                // RestSharp first deserializes the body through the handler registered for its
                // content type, which the constructor set to NewtonsoftJsonSerializer for the JSON
                // types.
                result = RestClient.Execute<T>(request);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // On 200 the body is parsed again with MinimizedJsonSettings and replaces
                    // whatever the handler produced. On other statuses, Data is left as RestSharp
                    // set it.
                    result.Data = JsonConvert.DeserializeObject<T>(result.Content, this.MinimizedJsonSettings);
                }
            }
            catch (Exception ex)
            {
                // A call that throws, or an OK body that does not deserialize, is returned as a
                // failed call that carries the error.
                result = result ?? new RestResponse<T>();
                // A failed parse keeps this response object, so Content and headers remain for the
                // log, StatusCode becomes 0 and Data keeps the value the handler gave it.
                result.StatusCode = 0;
                result.ResponseStatus = ResponseStatus.Error;
                result.ErrorMessage = ex.Message;
                result.ErrorException = ex;
            }

            _lastCallTimeUtc = DateTime.UtcNow;
            if (DebugRequestLog)
            {
                var JsonRequest = new
                {
                    Resource = request.Resource,
                    Parameters = from parameter in request.Parameters
                                 select new { Name = parameter.Name, Value = MaskSecretValue(parameter), Type = parameter.Type.ToString() },
                    Method = request.Method.ToString(),
                    RequestUri = MaskSecretUri(RestClient.BuildUri(request))
                };
                var JsonResponse = new
                {
                    StatusCode = result.StatusCode,
                    Content = result.Content,
                    Headers = result.Headers,
                    ResponseUri = MaskSecretUri(result.ResponseUri),
                    ErrorMessage = result.ErrorMessage
                };
                if (LogRequestsEvent != null)
                {
                    LogRequestsEvent.Invoke(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
                else
                {
                    System.Diagnostics.Trace.Write(string.Format("Request: {0}, Response: {1}", new JsonSerializer().Serialize(JsonRequest), new JsonSerializer().Serialize(JsonResponse)));
                }
            }
            return result;
        }

        /// <summary>
        /// Hide credentials of a request parameter in the debug log
        /// </summary>
        private static object MaskSecretValue(Parameter parameter)
        {
            // Masks by parameter name, ignoring case, so both an access_token parameter and an
            // Authorization parameter are logged as ***. Every other value, including the JSON
            // request body, is logged as is.
            if (string.Equals(parameter.Name, "access_token", StringComparison.OrdinalIgnoreCase)
                || string.Equals(parameter.Name, "Authorization", StringComparison.OrdinalIgnoreCase))
                return "***";
            return parameter.Value;
        }

        /// <summary>
        /// Hide the access token of an URI in the debug log
        /// </summary>
        private static string MaskSecretUri(Uri uri)
        {
            if (uri == null) return null;
            // Replaces everything after access_token= up to the next & or the end. For example,
            // ?format=json&access_token=abc123&mid=5 becomes ?format=json&access_token=***&mid=5.
            // IgnoreCase also matches ACCESS_TOKEN=, and $1 keeps the original spelling.
            return Regex.Replace(uri.ToString(), "(access_token=)[^&]*", "$1***", RegexOptions.IgnoreCase);
        }

        #endregion



        #region "Request header params"

        /// <summary>
        /// Headers that ApplyGenericRequestData copies onto each request. The dictionary is null
        /// until the first SetApplication call, so requests built before that carry none of them.
        /// </summary>
        private Dictionary<string, string> GenericSendHeaderParms { get; set; }

        /// <summary>
        /// Each argument sets its header when non-blank and removes it when null, empty or
        /// whitespace, so calling again with a blank value clears a header set earlier. Only
        /// requests built after the call see the change.
        /// </summary>
        public void SetApplication(string Application, string Version, string MachineName, string Uptime)
        {
            // Created on the first call; later calls update the same dictionary.
            if (GenericSendHeaderParms == null) GenericSendHeaderParms = new Dictionary<string, string>();

            // Indexer assignment overwrites an existing entry instead of throwing on a duplicate
            // key.
            if (!string.IsNullOrWhiteSpace(Application))
                GenericSendHeaderParms["Norvezo-App"] = Application;
            else if (GenericSendHeaderParms.ContainsKey("Norvezo-App")) GenericSendHeaderParms.Remove("Norvezo-App");

            if (!string.IsNullOrWhiteSpace(MachineName))
                GenericSendHeaderParms["Norvezo-App-M"] = MachineName;
            else if (GenericSendHeaderParms.ContainsKey("Norvezo-App-M")) GenericSendHeaderParms.Remove("Norvezo-App-M");

            if (!string.IsNullOrWhiteSpace(Version))
                GenericSendHeaderParms["Norvezo-App-V"] = Version;
            else if (GenericSendHeaderParms.ContainsKey("Norvezo-App-V")) GenericSendHeaderParms.Remove("Norvezo-App-V");
            
            if (!string.IsNullOrWhiteSpace(Uptime))
                GenericSendHeaderParms["Norvezo-App-Uptime"] = Uptime;
            else if (GenericSendHeaderParms.ContainsKey("Norvezo-App-Uptime")) GenericSendHeaderParms.Remove("Norvezo-App-Uptime");
        }

        #endregion



        #region "Client initiation"

        /// <summary>
        /// Username, Password and BaseAuth are stored as given, even when no authenticator results
        /// from them.
        /// </summary>
        public Client(string BaseUrl, string Username = null, string Password = null, bool BaseAuth = false, int DefaultTimeoutMs = 60_000)
        {
            // Basic auth is used only with BaseAuth and a Username or Password (below).
            this.BaseAuth = BaseAuth;
            this.Username = Username;
            this.Password = Password;

            this.BaseUrl = BaseUrl;
            defaulttimeoutms = DefaultTimeoutMs;

            // Each request builder adds a relative resource such as Config/, so BaseUrl sets the
            // rest of the path.
            RestClient = new RestClient(BaseUrl);

            // override with Newtonsoft
            RestClient.AddHandler("application/json", NewtonsoftJsonSerializer.Default);
            RestClient.AddHandler("text/json", NewtonsoftJsonSerializer.Default);
            RestClient.AddHandler("text/x-json", NewtonsoftJsonSerializer.Default);
            RestClient.AddHandler("text/javascript", NewtonsoftJsonSerializer.Default);
            // The *+json pattern sends structured types ending in +json to Newtonsoft as well.
            RestClient.AddHandler("*+json", NewtonsoftJsonSerializer.Default);

            // Timeout in milliseconds for each request of this client; 60000 unless the caller
            // passes another value.
            RestClient.Timeout = DefaultTimeoutMs;

            // With BaseAuth, a basic authenticator is attached when either value is non-blank, so a
            // username with an empty password still sends a header. Otherwise no authenticator is
            // set and access relies on the access_token query parameter.
            if (BaseAuth && (!string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(Password)))
            {
                // Example: BaseAuth true with Username "svc" and Password null attaches an
                // authenticator, while BaseAuth false with both values set attaches none.
                RestClient.Authenticator = new HttpBasicAuthenticator(Username, Password);
            }
        }

        public string BaseUrl { get; private set; }

        public string Username { get; private set; }

        /// <summary>
        /// Username and Password stay readable after construction; the request builders never read
        /// them and rely on RestClient.Authenticator instead.
        /// </summary>
        public string Password { get; private set; }

        public bool BaseAuth { get; private set; }

        /// <summary>
        /// Set the credentials after initiation
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="BaseAuth"></param>
        public void SetCredentials(string Username, string Password, bool BaseAuth)
        {
            // Unlike the constructor, this also clears an existing authenticator, so passing
            // BaseAuth false or blank credentials removes basic authentication from later calls.
            this.Username = Username;
            this.Password = Password;

            if (BaseAuth && (!string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(Password)))
            {
                RestClient.Authenticator = new HttpBasicAuthenticator(Username, Password);
            }
            else
            {
                RestClient.Authenticator = null;
            }
            this.BaseAuth = BaseAuth;
        }

        #endregion



        #region "Methods (Executed Request) - Group: File"

        /// <summary>
        /// Wrapper returned by Push. State is the HTTP status, or 0 when the call threw or the body
        /// failed to parse; ExceptionMessage is RestSharp's error text; Data is the parsed body.
        /// </summary>
        public class PushResponse
        {
            public HttpStatusCode State { get; set; }
            public string ExceptionMessage { get; set; }
            public syrotor.api.filemanager.defination.PushResponse Data { get; set; }
        }

        /// <summary>
        /// Same layout as PushResponse, for Pull results.
        /// </summary>
        public class PullResponse
        {
            public HttpStatusCode State { get; set; }
            public string ExceptionMessage { get; set; }
            public syrotor.api.filemanager.defination.PullResponse Data { get; set; }
        }
        /// <summary>
        /// Same layout, for GetConfig results.
        /// </summary>
        public class Config
        {
            public HttpStatusCode State { get; set; }
            public string ExceptionMessage { get; set; }
            public syrotor.api.filemanager.defination.Config Data { get; set; }
        }

        /// <summary>
        /// Status and error text only, with no body.
        /// </summary>
        public class DefaultResponse
        {
            public HttpStatusCode State { get; set; }
            public string ExceptionMessage { get; set; }

        }
        /// <summary>
        /// Raw result of the DataContent methods; the body fields are filled only when State is OK.
        /// </summary>
        public class ContentDataResponse
        {
            public HttpStatusCode State { get; set; }
            public string ExceptionMessage { get; set; }
            public String Content { get; set; }
            public Byte[] RawBytes { get; set; }
            public String ContentType { get; set; }
            public String ContentEncoding { get; set; }
        }

        /// <summary>
        /// Get alle FileManager Konfigurationen
        ///  [GET /Config]
        /// </summary>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        /// <returns>Typisiertes Result ist <see cref="syrotor.api.filemanager.defination.Config"/></returns>
        public Config GetConfig(string AccessToken, bool IsAdminToken = false, bool IsServiceToken = false, UInt32 Mid = 0, UInt32 Mno = 0, string handler = null, int usecode = 0)
        {
            // Builds the GET request, runs it typed and copies the status, error text and parsed
            // data into the wrapper. Failures of the call itself surface as State and
            // ExceptionMessage, not as exceptions.
            var request = _GetConfig(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode);
            var resultall = new Config();
            var result = Execute<syrotor.api.filemanager.defination.Config>(request);
            resultall.State = result.StatusCode;
            resultall.ExceptionMessage = result.ErrorMessage;
            resultall.Data = result.Data;
            return resultall;
        }

        /// <summary>
        /// Get alle FileManager Konfigurationen
        ///  [GET /Config]
        /// </summary>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        /// <returns>Typisiertes Result ist <see cref="System.String"/></returns>
        public ContentDataResponse GetConfigDataContent(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode)
        {
            // Same request as GetConfig, but the body is returned unparsed.
            var request = _GetConfig(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode);
            var resultstring = new ContentDataResponse();
            var result = Execute(request);
            resultstring.State = result.StatusCode;
            // On any status other than 200, including 0 after a thrown call, only State is set.
            // ExceptionMessage also stays null, because it is copied inside this branch.
            if (resultstring.State == System.Net.HttpStatusCode.OK)
            {
                resultstring.ExceptionMessage = result.ErrorMessage;
                resultstring.Content = result.Content;
                resultstring.RawBytes = result.RawBytes;
                resultstring.ContentEncoding = result.ContentEncoding;
                resultstring.ContentType = result.ContentType;
            }

            return resultstring;
        }

        /// <summary>
        /// Get alle FileManager Konfigurationen
        ///  [GET /Config]
        /// </summary>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        /// <returns></returns>
        private RestRequest _GetConfig(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode)
        {
            // GET Config/ with the common query parameters and no body.
            return _GetGenericFileManagerRequest("Config", Method.GET, AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode);
        }

        /// <summary>
        /// Pull Files from the online storage
        ///  [POST /Pull]
        /// </summary>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        /// <param name="pulllist">Liste mit den zu ladenden Dateien</param>
        /// <returns>Typisiertes Result ist <see cref="syrotor.api.filemanager.defination.PullResponse"/></returns>
        public PullResponse Pull(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, Dictionary<int, string> pulllist)
        {
            // Posts the pull list as JSON and parses a 200 reply into defination.PullResponse.
            var request = _Pull(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, pulllist);
            var resultall = new PullResponse();
            var result = Execute<syrotor.api.filemanager.defination.PullResponse>(request);
            resultall.State = result.StatusCode;
            resultall.ExceptionMessage = result.ErrorMessage;
            resultall.Data = result.Data;

            return resultall;
        }

        /// <summary>
        /// Same request as Pull with the reply left unparsed; fields other than State are set only
        /// on 200.
        /// </summary>
        public ContentDataResponse PullDataContent(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, Dictionary<int, string> pulllist)
        {
            var request = _Pull(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, pulllist);
            var resultstring = new ContentDataResponse();
            var result = Execute(request);
            resultstring.State = result.StatusCode;
            if (resultstring.State == System.Net.HttpStatusCode.OK)
            {
                resultstring.ExceptionMessage = result.ErrorMessage;
                resultstring.Content = result.Content;
                resultstring.RawBytes = result.RawBytes;
                resultstring.ContentEncoding = result.ContentEncoding;
                resultstring.ContentType = result.ContentType;
            }

            return resultstring;
        }

        private RestRequest _Pull(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, Dictionary<int, string> pulllist)
        {
            // The dictionary is serialized as a JSON object whose keys are the integers as
            // strings, so {3: "a.pdf"} becomes {"3": "a.pdf"}. A null list sends no body.
            return _PostJsonGenericFileManagerRequest("Pull", AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, pulllist);
        }

        /// <summary>
        /// Push files to the online storage
        ///  [POST /Push]
        /// </summary>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        /// <param name="files">Liste der Informationen und Dateien, welche hochgeladen werden sollen</param>
        /// <returns>Typisiertes Result ist <see cref="syrotor.api.filemanager.defination.PushResponse"/></returns>
        public PushResponse Push(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, List<defination.File> files)
        {
            // Posts the file list as a JSON array and parses a 200 reply into
            // defination.PushResponse.
            var request = _Push(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, files);
            var resultall = new PushResponse();
            var result = Execute<syrotor.api.filemanager.defination.PushResponse>(request);
            resultall.State = result.StatusCode;
            resultall.ExceptionMessage = result.ErrorMessage;
            resultall.Data = result.Data;

            return resultall;
        }

        /// <summary>
        /// Same request as Push with the reply left unparsed; fields other than State are set only
        /// on 200.
        /// </summary>
        public ContentDataResponse PushDataContent(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, List<defination.File> files)
        {
            var request = _Push(AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, files);
            var resultstring = new ContentDataResponse();
            var result = Execute(request);
            resultstring.State = result.StatusCode;
            if (resultstring.State == System.Net.HttpStatusCode.OK)
            {
                resultstring.ExceptionMessage = result.ErrorMessage;
                resultstring.Content = result.Content;
                resultstring.RawBytes = result.RawBytes;
                resultstring.ContentEncoding = result.ContentEncoding;
                resultstring.ContentType = result.ContentType;
            }

            return resultstring;
        }

        private RestRequest _Push(string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, List<defination.File> files)
        {
            // A null list sends the POST without a body, while an empty list sends [].
            return _PostJsonGenericFileManagerRequest("Push", AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode, files);
        }

        #endregion



        #region "Request builder"

        /// <summary>
        /// Serialize a object to JSON with the current global settings
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string serializeObject(object value)
        {
            // Uses jsonSerializerSettings, so null properties are dropped from request bodies and
            // the JSON is indented.
            return Newtonsoft.Json.JsonConvert.SerializeObject(value, jsonSerializerSettings);
        }

        private RestRequest _PostJsonGenericFileManagerRequest(string resource, string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode, object jsondata)
        {
            // The query parameters and headers come from the shared builder; only the body is
            // added here.
            var request = _GetGenericFileManagerRequest(resource, Method.POST, AccessToken, IsAdminToken, IsServiceToken, Mid, Mno, handler, usecode);

            if (jsondata != null)
            {
                // For a RequestBody parameter, RestSharp uses the parameter name as the content
                // type, so the body is sent as UTF-8 JSON.
                request.AddParameter("application/json; charset=utf-8", serializeObject(jsondata), ParameterType.RequestBody);
            }
            return request;
        }

        /// <summary>
        /// Build the generic request for /FileManager endpoints
        /// </summary>
        /// <param name="resource">Resource name relative to /FileManager</param>
        /// <param name="method">HTTP method to use for the request</param>
        /// <param name="AccessToken">Access token</param>
        /// <param name="IsAdminToken">Request with an admin token</param>
        /// <param name="IsServiceToken">Request with a service token</param>
        /// <param name="Mid">MandantId</param>
        /// <param name="Mno">Mandant SyrotorOffice</param>
        /// <param name="handler">Client eindeutiger Bezeichner des Handlers</param>
        /// <param name="usecode">Anwendungscode</param>
        private RestRequest _GetGenericFileManagerRequest(string resource, Method method, string AccessToken, bool IsAdminToken, bool IsServiceToken, UInt32 Mid, UInt32 Mno, string handler, int usecode)
        {
            // The trailing slash is part of the resource, so "Config" is requested as Config/
            // relative to BaseUrl.
            var request = new RestRequest(resource + "/", method);

            // Headers from SetApplication are copied onto each request as it is built.
            this.ApplyGenericRequestData(request);

            // format=json is sent on every request; the remaining parameters are optional.
            request.AddQueryParameter("format", "json");
            // A blank token adds no access_token parameter, so only the authenticator, if any,
            // identifies the caller.
            if (!string.IsNullOrWhiteSpace(AccessToken))
            {
                request.AddQueryParameter("access_token", AccessToken);
            }
            // 0 means "not set" for Mid and Mno, so each is sent only when positive.
            if (Mid > 0)
                request.AddQueryParameter("mid", Mid.ToString());

            if (Mno > 0)
                request.AddQueryParameter("mno", Mno.ToString());

            // Both flags can be set together; each adds its own parameter with the value 1.
            if (IsAdminToken) request.AddQueryParameter("adminrequest", "1");
            if (IsServiceToken) request.AddQueryParameter("servicerequest", "1");
            if (!string.IsNullOrWhiteSpace(handler))
            {
                request.AddQueryParameter("handler", handler);
            }
            // Only positive usecodes are sent. Example: Mid 12, Mno 0, usecode 3 and a token give
            // format=json&access_token=...&mid=12&usecode=3.
            if (usecode > 0) request.AddQueryParameter("usecode", usecode.ToString());

            return request;
        }

        /// <summary>
        /// Apply better defaults/general to a request
        /// </summary>
        /// <param name="request"></param>
        private void ApplyGenericRequestData(RestRequest request)
        {
            // Does nothing before the first SetApplication call or when every header has been
            // cleared.
            if (this.GenericSendHeaderParms != null && this.GenericSendHeaderParms.Count > 0)
            {
                foreach (var item in this.GenericSendHeaderParms)
                {
                    request.AddHeader(item.Key, item.Value);
                }
            }
        }




        #endregion



    }

}
