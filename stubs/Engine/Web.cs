// Plain stand-in of the Unity engine: WWW sends a real HTTP request (a form as a urlencoded POST
// body) and reports isDone, error and text once the answer is in. The host steps frames faster
// than real time, so a frame that asks isDone waits for the answer (up to a few seconds) as if the
// frame had taken that long: an answer is in on the first frame that looks.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	public class WWW
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly Task<string> request;
		private string failure;

		public WWW(string url, WWWForm form)
		{
			request = Send(url, form);
		}

		private async Task<string> Send(string url, WWWForm form)
		{
			try
			{
				HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
				string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				return body;
			}
			catch (System.Exception e)
			{
				failure = e.Message;
				return string.Empty;
			}
		}

		public bool isDone
		{
			get
			{
				if (!request.IsCompleted)
				{
					request.Wait(System.TimeSpan.FromSeconds(5));
				}
				return request.IsCompleted;
			}
		}

		public string error
		{
			get { return isDone ? failure : null; }
		}

		public string text
		{
			get { return isDone ? request.Result : string.Empty; }
		}
	}
}
