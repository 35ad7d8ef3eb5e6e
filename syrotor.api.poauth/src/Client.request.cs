/*
 * Wraps RestSharp calls so that a thrown exception comes back as a response with
 * ResponseStatus.Error rather than escaping to the caller. In the two deserializing paths, an OK
 * body that fails to deserialize is treated the same way. Each call stamps a last-call UTC time
 * held in static state that every Client instance shares. When DebugRequestLog is on, the request
 * and response are written as JSON, with secret values masked, to LogRequestsEvent or, if it has
 * no subscriber, to Trace.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;

namespace syrotor.api.poauth
{
    public partial class Client
	{
		/// <summary>
		/// Receives one formatted line per call, and only while DebugRequestLog is true.
		/// </summary>
		public delegate void LogRequestsHandler(string LogLine);
		public event LogRequestsHandler LogRequestsEvent;
		/// <summary>
		/// Static, so every Client instance writes the same value, and it is set after failed calls
		/// as well as successful ones.
		/// </summary>
		private static DateTime? _lastCallTimeUtc;
		private static TimeSpan? _minCallInterval;

		public RestClient RestClient { get; private set; }
		public bool DebugRequestLog { get; set; }

		/// <summary>
		/// The match is exact and case-sensitive, so a parameter named "access_token" is logged as
		/// "***" while any other name logs its actual value.
		/// </summary>
		private static object LogParameterValue(Parameter parameter)
		{
			switch (parameter.Name)
			{
				case "password":
				case "access_token":
				case "refresh_token":
				case "Authorization":
					return "***";
				default:
					return parameter.Value;
			}
		}

		/// <summary>
		/// Masks the tokens of a response body in the debug log: "access_token": "abc" is logged as
		/// "access_token": "***".
		/// </summary>
		private static string LogContent(string content)
		{
			// Group 1 keeps the quoted key, the colon with any surrounding whitespace, and the
			// opening quote; only the characters up to the next quote are replaced, so the closing
			// quote stays in place.
			return content == null ? null : Regex.Replace(content, "(\"(access_token|refresh_token)\"\\s*:\\s*\")[^\"]*", "$1***");
		}

		/// <summary>
		/// MissingMemberHandling.Ignore lets a response contain fields that T lacks without the
		/// deserialization throwing.
		/// </summary>
		private Newtonsoft.Json.JsonSerializerSettings MinimizedJsonSettings = new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
		/// <summary>
		/// Deserializes only a 200 OK body; for any other status the out value stays null and the
		/// response is returned unchanged, and callers must cast the out value to T.
		/// </summary>
		private IRestResponse ExecuteNewtonsoft<T>(IRestRequest request, out object DeserialObject)
		{
			DeserialObject = null;
			IRestResponse response = null;
			try
			{
				response = RestClient.Execute(request);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					DeserialObject = JsonConvert.DeserializeObject<T>(response.Content, MinimizedJsonSettings);
				}
			}
			catch (Exception ex)
			{
				// A call that throws, or an OK body that does not deserialize, is returned as a
				// failed call that carries the error.
				response = response ?? new RestResponse();
				// Status 0 marks the call as failed even when the server answered OK, so a caller
				// that checks for OK does not take a body that failed to deserialize as a success.
				response.StatusCode = 0;
				response.ResponseStatus = ResponseStatus.Error;
				response.ErrorMessage = ex.Message;
				response.ErrorException = ex;
			}
			_lastCallTimeUtc = DateTime.UtcNow;
			if (DebugRequestLog)
			{
				// Values are masked by LogParameterValue before serialization, so secrets never
				// reach the log line.
				var reqparams = request.Parameters.Select(parameter => new { Name = parameter.Name, Value = LogParameterValue(parameter), Type = parameter.Type.ToString() });
				// BuildUri yields the full address, including query parameters, as it would be
				// sent.
				var req = new { Resource = request.Resource, Parameters = reqparams, Method = request.Method.ToString(), Uri = RestClient.BuildUri(request) };
				var res = new { StatusCode = response.StatusCode, Content = LogContent(response.Content), Headers = response.Headers, ResponseUri = response.ResponseUri, ErrorMessage = response.ErrorMessage };

				var jsonreq = new RestSharp.Serialization.Json.JsonSerializer().Serialize(req);
				var jsonres = new RestSharp.Serialization.Json.JsonSerializer().Serialize(res);
				string log = @"Request: {0}, Response: {1}";

				// Only one sink receives each line: the event when it has a subscriber, otherwise
				// Trace.
				if (LogRequestsEvent != null)
				{
					LogRequestsEvent(string.Format(log, jsonreq, jsonres));
				}
				else
				{
					Trace.Write(string.Format(log, jsonreq, jsonres));
				}
			}
			return response;
		}

        /// <summary>
        /// Returns the raw response without deserializing it, so any status the server sent,
        /// including errors, is passed through as is.
        /// </summary>
        public IRestResponse Execute(IRestRequest request) {
            IRestResponse response = null;
            try {
                response = RestClient.Execute(request);
            } catch (Exception ex) {
                // A call that throws is returned as a failed call that carries the error.
                response = new RestResponse { ResponseStatus = ResponseStatus.Error, ErrorMessage = ex.Message, ErrorException = ex };
            }
            _lastCallTimeUtc = DateTime.UtcNow;
            if (DebugRequestLog) {
                var reqparams = request.Parameters.Select(parameter => new { Name = parameter.Name, Value = LogParameterValue(parameter), Type = parameter.Type.ToString() });
                var req = new { Resource = request.Resource, Parameters = reqparams, Method = request.Method.ToString(), Uri = RestClient.BuildUri(request) };
                var res = new { StatusCode = response.StatusCode, Content = LogContent(response.Content), Headers = response.Headers, ResponseUri = response.ResponseUri, ErrorMessage = response.ErrorMessage };

                var jsonreq = new RestSharp.Serialization.Json.JsonSerializer().Serialize(req);
                var jsonres = new RestSharp.Serialization.Json.JsonSerializer().Serialize(res);
                string log = @"Request: {0}, Response: {1}";

                if (LogRequestsEvent != null) {
                    LogRequestsEvent(string.Format(log, jsonreq, jsonres));
                } else {
                    Trace.Write(string.Format(log, jsonreq, jsonres));
                }
            }
            return response;
        }

        /// <summary>
        /// On a 200 OK, Data is set again from Content using MinimizedJsonSettings, replacing
        /// whatever RestSharp's own deserialization produced.
        /// </summary>
        public IRestResponse<T> Execute<T>(IRestRequest request) where T : new() {
            IRestResponse<T> response = null;
            try {
                response = RestClient.Execute<T>(request);
                if (response.StatusCode == HttpStatusCode.OK) {
                    response.Data = JsonConvert.DeserializeObject<T>(response.Content, MinimizedJsonSettings);
                }
            } catch (Exception ex) {
                // A call that throws, or an OK body that does not deserialize, is returned as a
                // failed call that carries the error.
                response = response ?? new RestResponse<T>();
                // As in ExecuteNewtonsoft, status 0 turns an OK response whose body failed to
                // deserialize into a failure.
                response.StatusCode = 0;
                response.ResponseStatus = ResponseStatus.Error;
                response.ErrorMessage = ex.Message;
                response.ErrorException = ex;
            }
            _lastCallTimeUtc = DateTime.UtcNow;
            if (DebugRequestLog) {
                var reqparams = request.Parameters.Select(parameter =>			new { Name = parameter.Name, Value = LogParameterValue(parameter), Type = parameter.Type.ToString() });
                var req = new { Resource = request.Resource, Parameters = reqparams, Method = request.Method.ToString(), Uri = RestClient.BuildUri(request) };
                var res = new {
					StatusCode = response.StatusCode,
					Content = LogContent(response.Content),
					Headers = response.Headers,
					ResponseUri = response.ResponseUri,
					ErrorMessage = response.ErrorMessage
				};

                var jsonreq = new RestSharp.Serialization.Json.JsonSerializer().Serialize(req);
                var jsonres = new RestSharp.Serialization.Json.JsonSerializer().Serialize(res);
                string log = @"Request: {0}, Response: {1}";

                if (LogRequestsEvent != null) {
                    LogRequestsEvent(string.Format(log, jsonreq, jsonres));
                } else {
                    Trace.Write(string.Format(log, jsonreq, jsonres));
                }
            }
            return response;
        }

	}
}
