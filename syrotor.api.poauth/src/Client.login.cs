/*
 * Wraps the service's form-POST endpoints for login, user and token data, and token refresh. Each
 * endpoint has a private builder that makes the RestRequest. A typed method sends that request
 * through Execute<T> and copies the status, error message and parsed Data into a response object.
 * A DataContent variant sends the same request through the untyped Execute and copies the raw body
 * fields only on HTTP 200. For login, user data and extended user data, Async wrappers run the
 * typed call on a thread-pool thread with delegate BeginInvoke. A callback then gets the delegate
 * back, calls EndInvoke, and raises the event that matches the result's type.
 */
using System;
using System.Net;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using System.Runtime.Remoting.Messaging;

namespace syrotor.api.poauth
{
    public partial class Client
	{
		#region AdminLogin

		/// <summary>
		/// Posts the admin form to acp_login/ and always returns a filled LoginResponse rather than
		/// throwing. A transport exception inside Execute&lt;T&gt; arrives here as State 0 with the
		/// exception message.
		/// </summary>
		public LoginResponse AdminLogin(string Username, string Password)
		{
			var request = _AdminLogin(Username, Password);

			LoginResponse output = new LoginResponse();
			var response = this.Execute<defination.LoginResponse>(request);
			// Execute<T> also resets StatusCode to 0 when a 200 body fails to deserialize. So a
			// 200 whose body is not valid for the target type reads here as State 0, with the JSON
			// error in ExceptionMessage.
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Sends the same admin form as AdminLogin but hands back the unparsed body, for callers
		/// that read the JSON themselves.
		/// </summary>
		public ContentDataResponse AdminLoginDataContent(string Username, string Password)
		{
			var request = _AdminLogin(Username, Password);

			ContentDataResponse output = new ContentDataResponse();
			// The untyped Execute leaves StatusCode at its default 0 when the call throws, so a
			// network failure shows up only as State 0.
			var response = Execute(request);
			output.State = response.StatusCode;
			// With a 401, for example, the output carries State Unauthorized and null Content,
			// RawBytes and type fields, so callers must test State before reading the body.
			if(output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// Builds the admin sign-in form request; both fields are sent even when null or empty.
		/// </summary>
		RestRequest _AdminLogin(string Username, string Password)
		{
			// The resource path is relative to the base URL given to the RestClient in the
			// constructor. With no body set, RestSharp sends the POST parameters as form fields.
			var request = new RestRequest("acp_login/", Method.POST);
			request.AddParameter("username", Username);
			request.AddParameter("password", Password);
			return request;
		}
		#endregion AdminLogin
	
		#region Login

		/// <summary>
		/// Handler for LoginEvent; raised on a thread-pool thread, so UI code must marshal back
		/// itself.
		/// </summary>
		public delegate void AsyncLoginHandler(LoginResponse o);
		/// <summary>
		/// Raised only by the LoginAsync path; the synchronous Login never raises it.
		/// </summary>
		public event AsyncLoginHandler LoginEvent;

		/// <summary>
		/// With no subscriber the finished login result is discarded.
		/// </summary>
		private void SetRaiseEvent(LoginResponse data)
		{
			if (LoginEvent != null)
			{
				LoginEvent(data);
			}
		}

		/// <summary>
		/// Runs on the thread-pool thread when the background Login ends; EndInvoke must be called
		/// once to collect the result and free the async state.
		/// </summary>
		private void LoginCallback(IAsyncResult ar)
		{
			// The cast holds because BeginInvoke on a delegate always yields a Remoting
			// AsyncResult whose AsyncDelegate is that delegate.
			var task = (AsyncResult)ar;
			// The cast must name the delegate type that LoginAsync created; any other type would
			// throw InvalidCastException on the pool thread.
			var caller = (LoginDefination)task.AsyncDelegate;

			// EndInvoke returns Login's result, or rethrows an exception Login threw, on this
			// callback thread. Event handlers also run on this thread.
			SetRaiseEvent(caller.EndInvoke(ar));
		}

		/// <summary>
		/// Signature must match Login exactly, since LoginAsync binds Login to it.
		/// </summary>
		private delegate LoginResponse LoginDefination(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false);
		/// <summary>
		/// Returns at once; the result arrives only through LoginEvent, and with no subscriber it
		/// is dropped.
		/// </summary>
		public void LoginAsync(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false)
		{
			// The optional values are passed explicitly to BeginInvoke, so 0, 0 and false reach
			// Login unchanged, and _Login then leaves those fields out.
			LoginDefination call = Login;
			// No state object is passed; the callback recovers the delegate from the AsyncResult
			// instead.
			call.BeginInvoke(Username, Password, mno, mid, service, new AsyncCallback(LoginCallback), null);
		}

		/// <summary>
		/// Receives the raw-body result of LoginDataContentAsync.
		/// </summary>
		public delegate void AsyncContentDataHandler(ContentDataResponse o);
		public event AsyncContentDataHandler LoginDataContentEvent;

        /// <summary>
        /// Its parameters and defaults must match LoginDataContent for the method group to bind to
        /// it in LoginDataContentAsync.
        /// </summary>
        private delegate ContentDataResponse LoginDataContentDefination(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false);

		/// <summary>
		/// Same pattern as LoginCallback, but raises LoginDataContentEvent directly.
		/// </summary>
		private void LoginDataContentCallback(IAsyncResult ar)
		{
			var task = (AsyncResult)ar;
			var caller = (LoginDataContentDefination)task.AsyncDelegate;
			// EndInvoke runs before the subscriber check, so the async call is always completed
			// even when nobody listens.
			var dataResult = caller.EndInvoke(ar);
			if (LoginDataContentEvent != null)
			{
				LoginDataContentEvent(dataResult);
			}
		}

		/// <summary>
		/// Returns at once; the raw result is delivered only through LoginDataContentEvent.
		/// </summary>
		public void LoginDataContentAsync(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false)
		{
			LoginDataContentDefination call = LoginDataContent;
			call.BeginInvoke(Username, Password, mno, mid, service, new AsyncCallback(LoginDataContentCallback), null);
		}

		/// <summary>
		/// On a non-OK status only State is set, so ExceptionMessage is null even when the
		/// transport failed.
		/// </summary>
		public ContentDataResponse LoginDataContent(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false)
		{
			// Uses the same builder as Login, so both send an identical form and differ only in
			// how the reply is handled.
			var request = _Login(Username, Password, mno, mid, service);

			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// Unlike the raw variant, ExceptionMessage and Data are copied whatever the status.
		/// </summary>
		public LoginResponse Login(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false)
		{
			// The method that LoginAsync runs in the background; called directly, it blocks until
			// the request ends or the client timeout expires.
			var request = _Login(Username, Password, mno, mid, service);

			LoginResponse output = new LoginResponse();
			var response = this.Execute<defination.LoginResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Zero means absent: mno and mid are only sent when above 0, and service only when true,
		/// as "1".
		/// </summary>
		RestRequest _Login(string Username, string Password, uint mno = 0, uint mid = 0, bool service = false)
		{
			// For example, _Login("u", "p", 5, 0, true) sends username, password, mno=5 and
			// service=1, with no mid field. Because the values are uint, 0 is the only one left
			// out.
			var request = new RestRequest("login/", Method.POST);
			request.AddParameter("username", Username);
			request.AddParameter("password", Password);
			if (mno > 0)
			{
				request.AddParameter("mno", mno);
			}
			if (mid > 0)
			{
				request.AddParameter("mid", mid);
			}
			if (service)
			{
				request.AddParameter("service", "1");
			}
			return request;
		}
		#endregion Login

		#region AdminUserdata

		/// <summary>
		/// Raw-body variant of GetAdminUserdata, using the same acp_getuserdata/ form.
		/// </summary>
		public ContentDataResponse GetAdminUserdataDataContent(string AccessToken)
		{
			var request = _GetAdminUserdata(AccessToken);

			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// Posts the access token and parses the reply as defination.AdminUserDataResponse. Like
		/// the other typed calls, it reports failures through State and ExceptionMessage instead of
		/// throwing.
		/// </summary>
		public AdminUserDataResponse GetAdminUserdata(string AccessToken)
		{
			var request = _GetAdminUserdata(AccessToken);
			AdminUserDataResponse output = new AdminUserDataResponse();
			var response = this.Execute<defination.AdminUserDataResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		RestRequest _GetAdminUserdata(string AccessToken)
		{
			var request = new RestRequest("acp_getuserdata/", Method.POST);
			// The token travels as a form field named access_token, which the debug log masks by
			// that name.
			request.AddParameter("access_token", AccessToken);
			return request;
		}

		#endregion AdminUserdata

		#region Userdata

		/// <summary>
		/// Receives the DataResponse produced by GetUserdataAsync.
		/// </summary>
		public delegate void AsyncGetUserdataHandler(DataResponse o);
		public event AsyncGetUserdataHandler GetUserdataEvent;

		/// <summary>
		/// Overload picked by argument type; each response type raises its own event.
		/// </summary>
		private void SetRaiseEvent(DataResponse data)
		{
			if (GetUserdataEvent != null)
			{
				GetUserdataEvent(data);
			}
		}

		/// <summary>
		/// Same recovery steps as LoginCallback; the DataResponse result selects the SetRaiseEvent
		/// overload that raises GetUserdataEvent.
		/// </summary>
		private void GetUserdataCallback(IAsyncResult ar)
		{
			var task = (AsyncResult)ar;
			var caller = (GetUserdataDefination)task.AsyncDelegate;

			SetRaiseEvent(caller.EndInvoke(ar));
		}

		private delegate DataResponse GetUserdataDefination(string AccessToken, string softwareid = null);
		/// <summary>
		/// A null softwareid stays null through BeginInvoke, so the background request omits that
		/// field.
		/// </summary>
		public void GetUserdataAsync(string AccessToken, string softwareid = null)
		{
			GetUserdataDefination call = GetUserdata;
			call.BeginInvoke(AccessToken, softwareid, new AsyncCallback(GetUserdataCallback), null);
		}

		/// <summary>
		/// Parses getuserdata/ as defination.DataResponse. GetUserdataAsInternal hits the same
		/// resource but parses the richer internal type.
		/// </summary>
		public DataResponse GetUserdata(string AccessToken, string softwareid = null)
		{
			var request = _GetUserdata(AccessToken,softwareid);

			DataResponse output = new DataResponse();
			var response = this.Execute<defination.DataResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Raw-body variant of GetUserdata; the same softwareid rule applies.
		/// </summary>
		public ContentDataResponse GetUserdataDataContent(string AccessToken, string softwareid = null)
		{
			var request = _GetUserdata(AccessToken,softwareid);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// A null, empty or whitespace-only softwareid is left out of the form.
		/// </summary>
		RestRequest _GetUserdata(string AccessToken, string softwareid = null)
		{
			// For example, softwareid "abc" is sent, while null, "" or "   " produce a form with
			// access_token only.
			var request = new RestRequest("getuserdata/", Method.POST);
			request.AddParameter("access_token", AccessToken);
			if (!string.IsNullOrWhiteSpace(softwareid))
			{
				request.AddParameter("softwareid", softwareid);
			}
			return request;
		}

		/// <summary>
		/// Returns the same ExtendDataResponse type as GetExtendUserdata, but the request carries
		/// no extend field, so the server gets the plain user-data form.
		/// </summary>
		public ExtendDataResponse GetUserdataAsInternal(string AccessToken, string softwareid = null)
		{
			var request = _GetUserdataAsInternal(AccessToken,softwareid);
			ExtendDataResponse output = new ExtendDataResponse();
			var response = this.Execute<defination.InternalDataResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Raw-body variant of GetUserdataAsInternal; the request is identical to the one
		/// GetUserdataDataContent sends.
		/// </summary>
		public ContentDataResponse GetUserdataAsInternalDataContent(string AccessToken, string softwareid = null)
		{
			var request = _GetUserdataAsInternal(AccessToken,softwareid);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// Builds the same request as _GetUserdata; only the expected response type differs.
		/// </summary>
		RestRequest _GetUserdataAsInternal(string AccessToken, string softwareid = null)
		{
			var request = new RestRequest("getuserdata/", Method.POST);
			request.AddParameter("access_token", AccessToken);
			if (!string.IsNullOrWhiteSpace(softwareid))
			{
				request.AddParameter("softwareid", softwareid);
			}
			return request;
		}

		/// <summary>
		/// Posts to gettokendata/ and parses the reply into the same defination.DataResponse used
		/// for user data.
		/// </summary>
		public DataResponse GetTokendata(string AccessToken, string softwareid = null, bool extraclientinfo = false)
		{
			var request = _GetTokendata(AccessToken,softwareid,extraclientinfo);

			DataResponse output = new DataResponse();
			var response =  this.Execute<defination.DataResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Raw-body variant of GetTokendata; the optional fields follow the same omission rules.
		/// </summary>
		public ContentDataResponse GetTokendataDataContent(string AccessToken, string softwareid = null, bool extraclientinfo = false)
		{
			var request = _GetTokendata(AccessToken, softwareid, extraclientinfo);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// extraClientInfo is sent as "1" only when requested and is otherwise omitted.
		/// </summary>
		RestRequest _GetTokendata(string AccessToken, string softwareid = null, bool extraclientinfo = false)
		{
			// For example, ("t", null, true) sends access_token=t and extraClientInfo=1 with no
			// softwareid field.
			var request = new RestRequest("gettokendata/", Method.POST);
			request.AddParameter("access_token", AccessToken);
			if (!string.IsNullOrWhiteSpace(softwareid))
			{
				request.AddParameter("softwareid", softwareid);
			}
			if(extraclientinfo)
			{
				request.AddParameter("extraClientInfo", "1");
			}
			return request;
		}



		#endregion Userdata

		#region ExtendUserdata


		/// <summary>
		/// Receives the ExtendDataResponse produced by GetExtendUserdataAsync.
		/// </summary>
		public delegate void AsyncGetExtendUserdataHandler(ExtendDataResponse o);
		public event AsyncGetExtendUserdataHandler GetExtendUserdataEvent;

		/// <summary>
		/// Overload for ExtendDataResponse; with no subscriber the result is discarded.
		/// </summary>
		private void SetRaiseEvent(ExtendDataResponse data)
		{
			if (GetExtendUserdataEvent != null)
			{
				GetExtendUserdataEvent(data);
			}
		}

		/// <summary>
		/// Same recovery steps as LoginCallback; the cast must match the delegate type created in
		/// GetExtendUserdataAsync.
		/// </summary>
		private void GetExtendUserdataCallback(IAsyncResult ar)
		{
			var task = (AsyncResult)ar;
			var caller = (GetExtendUserdataDefination)task.AsyncDelegate;

			SetRaiseEvent(caller.EndInvoke(ar));
		}

		private delegate ExtendDataResponse GetExtendUserdataDefination(string AccessToken);
		/// <summary>
		/// Unlike GetUserdataAsync, this takes no softwareid, because the extended request never
		/// sends one.
		/// </summary>
		public void GetExtendUserdataAsync(string AccessToken)
		{
			GetExtendUserdataDefination call = GetExtendUserdata;
			call.BeginInvoke(AccessToken, new AsyncCallback(GetExtendUserdataCallback), null);
		}


		/// <summary>
		/// Parses the reply as defination.InternalDataResponse, the same type GetUserdataAsInternal
		/// uses.
		/// </summary>
		public ExtendDataResponse GetExtendUserdata(string AccessToken)
		{
			var request = _GetExtendUserdata(AccessToken);


			ExtendDataResponse output = new ExtendDataResponse();
			var response = this.Execute<defination.InternalDataResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}

		/// <summary>
		/// Raw-body variant of GetExtendUserdata; the request sends the same extend flag.
		/// </summary>
		public ContentDataResponse GetExtendUserdataDataContent(string AccessToken)
		{
			var request = _GetExtendUserdata(AccessToken);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}




		/// <summary>
		/// Same resource as plain user data; the "extend" flag selects the extended payload.
		/// </summary>
		RestRequest _GetExtendUserdata(string AccessToken)
		{
			var request = new RestRequest("getuserdata/", Method.POST);
			request.AddParameter("access_token", AccessToken);
			request.AddParameter("extend", "1");
			return request;
		}
		#endregion ExtendUserdata

		#region Refresh

		/// <summary>
		/// Refresh against the admin path acp_refresh/; the typed result fills State,
		/// ExceptionMessage and Data the same way as the logins.
		/// </summary>
		public RefreshResponse AdminRefresh(string RefreshToken)
		{
			var request = _RefreshToken("acp_refresh/", RefreshToken);
			RefreshResponse output = new RefreshResponse();
			var response = this.Execute<defination.RefreshResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}


		/// <summary>
		/// Raw-body variant of AdminRefresh; body fields are copied only on 200.
		/// </summary>
		public ContentDataResponse AdminRefreshDataContent(string RefreshToken)
		{
			var request = _RefreshToken("acp_refresh/", RefreshToken);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}


		/// <summary>
		/// Same refresh form as AdminRefresh, sent to the user path refresh/.
		/// </summary>
		public RefreshResponse Refresh(string RefreshToken)
		{
			var request = _RefreshToken("refresh/", RefreshToken);
			RefreshResponse output = new RefreshResponse();
			var response = this.Execute<defination.RefreshResponse>(request);
			output.State = response.StatusCode;
			output.ExceptionMessage = response.ErrorMessage;
			output.Data = response.Data;
			return output;
		}


		/// <summary>
		/// Raw-body variant of Refresh; body fields are copied only on 200.
		/// </summary>
		public ContentDataResponse RefreshDataContent(string RefreshToken)
		{
			var request = _RefreshToken("refresh/", RefreshToken);
			ContentDataResponse output = new ContentDataResponse();
			var response = Execute(request);
			output.State = response.StatusCode;
			if (output.State == HttpStatusCode.OK)
			{
				output.ExceptionMessage = response.ErrorMessage;
				output.Content = response.Content;
				output.RawBytes = response.RawBytes;
				output.ContentEncoding = response.ContentEncoding;
				output.ContentType = response.ContentType;
			}
			return output;
		}

		/// <summary>
		/// Shared by user and admin refresh; only the resource path differs.
		/// </summary>
		RestRequest _RefreshToken(string path, string RefreshToken)
		{
			var request = new RestRequest(path, Method.POST);
			// The name refresh_token is on the debug log's mask list, so the token is logged as
			// "***".
			request.AddParameter("refresh_token", RefreshToken);
			return request;
		}
		#endregion Refresh
	}

}
