// Stand-in for Unity's engine: WWW and WWWForm over real HTTP (HttpClient). A request runs in the
// background and is finished on the main loop at the start of the next frame; requests go out one after
// another, in the order they were made. Where WWW_PROXY holds a base address, every request goes there
// with its path and query unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient sClient = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(15) };
		static readonly List<WWW> sPending = new List<WWW>();
		static Task sLast = Task.CompletedTask;
		const int WaitMillis = 15000;

		class Result
		{
			public byte[] bytes;
			public string error;
			public Dictionary<string, string> headers = new Dictionary<string, string>();
		}

		readonly string mUrl;
		readonly Task<Result> mTask;
		readonly CancellationTokenSource mCancel = new CancellationTokenSource();
		bool mDone;
		byte[] mBytes = new byte[0];
		string mError;
		Dictionary<string, string> mHeaders = new Dictionary<string, string>();
		Texture2D mTexture;
		AssetBundle mBundle;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			mUrl = url;
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Route(url));
			}
			catch (Exception e)
			{
				mTask = Task.FromResult(new Result { error = e.Message });
				lock (sPending) sPending.Add(this);
				return;
			}
			string contentType = null;
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
			}
			CancellationToken token = mCancel.Token;
			lock (sPending)
			{
				Task before = sLast;
				mTask = Task.Run(async () => { await before; return await Send(request, token); });
				sLast = mTask;
				sPending.Add(this);
			}
		}

		// The address the request really goes to: WWW_PROXY's base with the url's path and query.
		internal static Uri Route(string url)
		{
			Uri u = new Uri(url);
			string proxy = Environment.GetEnvironmentVariable("WWW_PROXY");
			if (string.IsNullOrEmpty(proxy) || u.IsFile) return u;
			Uri p = new Uri(proxy);
			UriBuilder b = new UriBuilder(p.Scheme, p.Host, p.Port);
			b.Path = u.AbsolutePath;
			b.Query = u.Query.TrimStart('?');
			return b.Uri;
		}

		static async Task<Result> Send(HttpRequestMessage request, CancellationToken token)
		{
			Result r = new Result();
			try
			{
				if (request.RequestUri.IsFile)
				{
					r.bytes = File.ReadAllBytes(request.RequestUri.LocalPath);
					return r;
				}
				using (HttpResponseMessage response = await sClient.SendAsync(request, token).ConfigureAwait(false))
				{
					r.bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					r.headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					if ((int)response.StatusCode >= 400) r.error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				r.error = e is TaskCanceledException ? "Request timeout" : e.Message;
				r.bytes = new byte[0];
			}
			return r;
		}

		// At a frame's start: every request started before is waited for and finished.
		internal static void FinishPending()
		{
			WWW[] pending;
			lock (sPending)
			{
				pending = sPending.ToArray();
				sPending.Clear();
			}
			foreach (WWW w in pending)
			{
				Result r;
				try
				{
					// The main loop blocks here for up to WaitMillis per request, unlike Unity,
					// where a frame never waits on a download.
					if (w.mTask.Wait(WaitMillis)) r = w.mTask.Result;
					else { w.mCancel.Cancel(); r = new Result { error = "Request timeout", bytes = new byte[0] }; }
				}
				catch (Exception e)
				{
					r = new Result { error = e.Message, bytes = new byte[0] };
				}
				w.mBytes = r.bytes ?? new byte[0];
				w.mError = r.error;
				w.mHeaders = r.headers;
				w.mDone = true;
			}
		}

		internal static void ClearPending()
		{
			lock (sPending)
			{
				foreach (WWW w in sPending) w.mCancel.Cancel();
				sPending.Clear();
			}
		}

		public override bool keepWaiting { get { return !mDone; } }

		public string url { get { return mUrl; } }
		public string error { get { return mError; } }

		public string text
		{
			get
			{
				if (!mDone) return string.Empty;
				int start = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(mBytes, start, mBytes.Length - start);
			}
		}

		public Texture2D texture
		{
			get
			{
				// The texture is only named from the url's file name, is not built from the
				// downloaded bytes, and is given even before the request is done, unlike Unity,
				// which decodes the bytes as an image.
				if (mTexture == null) mTexture = new Texture2D(Path.GetFileNameWithoutExtension(new Uri(mUrl).AbsolutePath));
				return mTexture;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!mDone || mError != null) return null;
				// The bundle is only named from the url's file name and loads nothing from the
				// bytes, unlike Unity, which builds the bundle from the downloaded data.
				if (mBundle == null) mBundle = new AssetBundle(Path.GetFileNameWithoutExtension(new Uri(mUrl).AbsolutePath));
				return mBundle;
			}
		}

		public void Dispose()
		{
			if (!mDone) mCancel.Cancel();
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+"); }
	}

	public class WWWForm
	{
		readonly List<string> mNames = new List<string>();
		readonly List<byte[]> mValues = new List<byte[]>();
		readonly List<string> mFileNames = new List<string>();
		readonly List<string> mTypes = new List<string>();
		readonly string mBoundary = "----formboundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
		bool mMultipart;

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

		public void AddField(string fieldName, string value, Encoding e)
		{
			mNames.Add(fieldName);
			mValues.Add(e.GetBytes(value ?? string.Empty));
			mFileNames.Add(null);
			mTypes.Add("text/plain; charset=\"utf-8\"");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = mMultipart ? "multipart/form-data; boundary=\"" + mBoundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				if (!mMultipart)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < mNames.Count; i++)
					{
						if (i > 0) sb.Append('&');
						sb.Append(WWW.EscapeURL(mNames[i])).Append('=').Append(WWW.EscapeURL(Encoding.UTF8.GetString(mValues[i])));
					}
					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				using (MemoryStream ms = new MemoryStream())
				{
					for (int i = 0; i < mNames.Count; i++)
					{
						StringBuilder head = new StringBuilder();
						head.Append("--").Append(mBoundary).Append("\r\n");
						head.Append("Content-Type: ").Append(mTypes[i]).Append("\r\n");
						head.Append("Content-disposition: form-data; name=\"").Append(mNames[i]).Append('"');
						if (mFileNames[i] != null) head.Append("; filename=\"").Append(mFileNames[i]).Append('"');
						head.Append("\r\n\r\n");
						byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
						ms.Write(hb, 0, hb.Length);
						ms.Write(mValues[i], 0, mValues[i].Length);
						ms.Write(new byte[] { 13, 10 }, 0, 2);
					}
					byte[] tail = Encoding.UTF8.GetBytes("--" + mBoundary + "--\r\n");
					ms.Write(tail, 0, tail.Length);
					return ms.ToArray();
				}
			}
		}
	}
}
