using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using syrotor.api.filemanager;

namespace syrotor.api.poauth
{
    public partial class Client
	{
		/// <summary>
		/// Overwritten by the constructor, whose own default is 60000 ms.
		/// </summary>
		private int defaulttimeoutms = 5000;

		/// <summary>
		/// Constructor
		/// Recomened to use https
		/// </summary>
		/// <param name="BaseUrl">e.g. http://127.0.0.1:8873/api/</param>
		/// <param name="BaseAuth">Use basehttpauth</param>
		public Client(string BaseUrl, string Username, string Password, bool BaseAuth, int DefaultTimeoutMs = 60000)
		{
			this.BaseAuth = BaseAuth; 
			this.Username = Username;
			this.Password = Password;
			this.BaseUrl = BaseUrl;
			defaulttimeoutms = DefaultTimeoutMs;

			RestClient = new RestClient(BaseUrl);
			RestClient.AddHandler("application/json", NewtonsoftJsonSerializer.Default);
			RestClient.AddHandler("text/json", NewtonsoftJsonSerializer.Default);
			RestClient.AddHandler("text/x-json", NewtonsoftJsonSerializer.Default);
			RestClient.AddHandler("text/javascript", NewtonsoftJsonSerializer.Default);
			// The wildcard routes any "+json" content type to the Newtonsoft handler too.
			RestClient.AddHandler("*+json", NewtonsoftJsonSerializer.Default); // Hack to enable NewtonsoftJsonSerializer "by default", as it is correct request of class.
			RestClient.Timeout = DefaultTimeoutMs;
			if (BaseAuth && (!string.IsNullOrWhiteSpace(this.Username) || !string.IsNullOrWhiteSpace(this.Password)))
			{
				RestClient.Authenticator = new HttpBasicAuthenticator(Username, Password);
			}
		}

		public string BaseUrl { get; private set; }
		public string Username { get; private set; }
		public string Password { get; private set; }
		public bool BaseAuth { get; private set; }


		/// <summary>
		/// Without BaseAuth, or with blank username and password, the authenticator is removed;
		/// otherwise it is replaced with the new pair.
		/// </summary>
		public void SetCredentials(string Username, string Password, bool BaseAuth)
		{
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
	}
}
