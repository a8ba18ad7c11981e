/*
 * Posts a JSON string to the registration URL with its WebClient, logs the request and the reply,
 * and parses the session id from the reply. Dispose releases the client and clears it, so a later
 * CancelAsync does nothing.
 */
using System;
using System.Net;
using System.Net.Http;
using Talritra.CAT.Logging;

namespace Talritra.CAT.Web
{
	public class Registration : IDisposable
	{
		public WebClient Host;

		public void Dispose()
		{
			if (Host != null)
			{
				Host.Dispose();
				Host = null;
			}
		}

		public void CancelAsync()
		{
			Host?.CancelAsync();
		}

		public Host.Registration.Response Post(string data)
		{
			Logging.Registration.Request.Log(Web.Host.Registration.Url, HttpMethod.Post.Method, data);

			var response = Host.UploadString(Web.Host.Registration.Url, HttpMethod.Post.Method, data);

			Logging.Registration.Response.Log(response);

			return Factory.Registration.Response.Generate(response);
		}
	}
}
