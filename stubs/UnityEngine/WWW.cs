// Stand-in for the Unity engine's WWW and WWWForm: real HTTP through one HttpClient (which follows the http_proxy
// setting), run as a task the frame loop waits on; file:// URLs read the file. Asset bundles can't be read here:
// a downloaded bundle hands out blank assets of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction {
		static readonly HttpClient client = new HttpClient();

		volatile bool done;
		byte[] data;
		string err;
		AssetBundle bundle;

		public WWW(string url) { Begin(url, null); }

		// Posts the bytes as an HTML form (application/x-www-form-urlencoded).
		public WWW(string url, byte[] postData) { Begin(url, postData); }

		void Begin(string url, byte[] post) {
			Host.TrackTask(Task.Run(async () => {
				try {
					if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
						data = File.ReadAllBytes(new Uri(url).LocalPath);
					} else {
						HttpResponseMessage res;
						if (post == null) {
							res = await client.GetAsync(url);
						} else {
							var content = new ByteArrayContent(post);
							content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
							res = await client.PostAsync(url, content);
						}
						data = await res.Content.ReadAsByteArrayAsync();
						if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				} catch (Exception e) {
					err = e.Message;
				}
				done = true;
			}));
		}

		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }

		// Empty until done; after an error they hold what the server sent, if anything.
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string error { get { return done ? err : null; } }

		public AssetBundle assetBundle {
			get {
				if (bundle == null && done && err == null) bundle = new AssetBundle();
				return bundle;
			}
		}

		// Frees what was read.
		public void Dispose() {
			data = null;
			bundle = null;
		}
	}

	public class WWWForm {
		readonly List<byte[]> fields = new List<byte[]>();

		public void AddField(string fieldName, string value) { Add(fieldName, Encoding.UTF8.GetBytes(value)); }

		// Binary fields are URL-encoded byte by byte like the others (the form is always sent url-encoded), so the
		// file name and the type aren't sent.
		public void AddBinaryData(string fieldName, byte[] contents) { Add(fieldName, contents); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { Add(fieldName, contents); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { Add(fieldName, contents); }

		void Add(string name, byte[] value) {
			var f = new List<byte>(HttpUtility.UrlEncodeToBytes(name, Encoding.UTF8));
			f.Add((byte)'=');
			f.AddRange(HttpUtility.UrlEncodeToBytes(value));
			fields.Add(f.ToArray());
		}

		// The url-encoded form: name=value pairs joined by '&'.
		public byte[] data {
			get {
				var all = new List<byte>();
				foreach (byte[] f in fields) {
					if (all.Count > 0) all.Add((byte)'&');
					all.AddRange(f);
				}
				return all.ToArray();
			}
		}
	}
}
