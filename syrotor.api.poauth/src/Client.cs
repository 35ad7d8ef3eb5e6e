/*
 * Nested result types pair an HTTP status code and an exception message with a payload. The
 * payload is either a typed object from the defination namespace or, in ContentDataResponse, the
 * raw body with its bytes, content type and encoding. DefaultResponse carries no payload at all,
 * only the status and the message.
 */
using System.Net;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;

namespace syrotor.api.poauth
{
    public partial class Client
    { 
		public class LoginResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public defination.LoginResponse Data { get; set; }
		}

		public class DataResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public defination.DataResponse Data { get; set; }
		}

		public class AdminUserDataResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public defination.AdminUserDataResponse Data { get; set; }
		}
		public class ExtendDataResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public defination.InternalDataResponse Data { get; set; }
		}

		public class RefreshResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public defination.RefreshResponse Data { get; set; }
		}
		/// <summary>
		/// Has no Data member, so a caller gets back only the status code and any exception
		/// message.
		/// </summary>
		public class DefaultResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
		}

		/// <summary>
		/// Keeps the body both as text and as raw bytes, along with its content type and encoding,
		/// so it is passed on without being deserialized.
		/// </summary>
		public class ContentDataResponse
		{
			public HttpStatusCode State { get; set; }
			public string ExceptionMessage { get; set; }
			public string Content { get; set; }
			public byte[] RawBytes { get; set; }
			public string ContentType { get; set; }
			public string ContentEncoding { get; set; }
		}

	}
}
