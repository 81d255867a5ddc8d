// A small working replacement for the BestHTTP plug-in over System.Net.Http: a request goes out at
// once, and its callback runs on the host's thread at the loop turn after the answer arrives.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest request, HTTPResponse response);

	public class HTTPResponse
	{
		public string DataAsText;
		public bool IsSuccess;
	}

	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private readonly Uri uri;
		private readonly HTTPMethods method;
		private readonly OnRequestFinishedDelegate callback;
		private Forms.UnityForm form;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) {}

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.method = method;
			this.callback = callback;
		}

		public void SetForm(Forms.UnityForm form)
		{
			this.form = form;
		}

		/// <summary>
		/// The response is null when the server can't be reached.
		/// </summary>
		public HTTPRequest Send()
		{
			EngineLoop.BeginRequest();
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					HttpRequestMessage message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
					if (form != null)
					{
						message.Content = new FormUrlEncodedContent(form.Fields);
					}
					using (HttpResponseMessage answer = await client.SendAsync(message))
					{
						response = new HTTPResponse { DataAsText = await answer.Content.ReadAsStringAsync(), IsSuccess = answer.IsSuccessStatusCode };
					}
				}
				catch (Exception)
				{
				}
				EngineLoop.EndRequest(() =>
				{
					if (callback != null)
					{
						callback(this, response);
					}
				});
			});
			return this;
		}
	}
}

namespace BestHTTP.Forms
{
	public class UnityForm
	{
		internal readonly List<KeyValuePair<string, string>> Fields;

		public UnityForm(WWWForm form)
		{
			Fields = form.fields;
		}
	}
}
