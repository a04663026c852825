// Stand-in for UnityEngine.WWW: real HTTP with System.Net on a background thread (GET, or POST when data is given), with Unity 4's error and header forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly string url_;
		volatile bool done_;
		byte[] bytes_ = new byte[0];
		string error_;
		Dictionary<string, string> headers_ = new Dictionary<string, string>();
		long got_, total_ = -1;
		HttpWebRequest req_;
		string cacheFile_;
		AssetBundle bundle_;
		bool bundleRead_;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			url_ = url;
			cacheFile_ = cacheFile;
			if (cacheFile != null && File.Exists(cacheFile)) {
				bytes_ = File.ReadAllBytes(cacheFile);
				done_ = true;
				return;
			}
			Thread t = new Thread(() => Run(postData, headers));
			t.IsBackground = true;
			t.Start();
		}

		void Run(byte[] postData, Dictionary<string, string> headers)
		{
			try {
				if (url_.StartsWith("file://", StringComparison.Ordinal)) {
					string path = new Uri(url_).LocalPath;
					bytes_ = Directory.Exists(path) ? Pack(path) : File.ReadAllBytes(path);
					done_ = true;
					return;
				}
				HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url_);
				req_ = r;
				r.ServicePoint.Expect100Continue = false;
				if (headers != null) {
					foreach (KeyValuePair<string, string> h in headers) {
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) r.ContentType = h.Value;
						else r.Headers[h.Key] = h.Value;
					}
				}
				if (postData != null) {
					r.Method = "POST";
					if (r.ContentType == null) r.ContentType = "application/x-www-form-urlencoded";
					r.ContentLength = postData.Length;
					using (Stream s = r.GetRequestStream()) s.Write(postData, 0, postData.Length);
				}
				HttpWebResponse resp;
				try {
					resp = (HttpWebResponse)r.GetResponse();
				}
				catch (WebException e) {
					resp = e.Response as HttpWebResponse;
					if (resp == null) throw;
				}
				using (resp) {
					Dictionary<string, string> h = new Dictionary<string, string>();
					h["STATUS"] = "HTTP/" + resp.ProtocolVersion + " " + (int)resp.StatusCode + " " + resp.StatusDescription;
					foreach (string k in resp.Headers.AllKeys) h[k.ToUpperInvariant()] = resp.Headers[k];
					total_ = resp.ContentLength;
					MemoryStream ms = new MemoryStream();
					using (Stream s = resp.GetResponseStream()) {
						byte[] buf = new byte[16384];
						for (int n; (n = s.Read(buf, 0, buf.Length)) > 0; got_ += n) ms.Write(buf, 0, n);
					}
					bytes_ = ms.ToArray();
					headers_ = h;
					if ((int)resp.StatusCode >= 400) error_ = (int)resp.StatusCode + " " + resp.StatusDescription;
					else if (cacheFile_ != null) {
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile_));
						File.WriteAllBytes(cacheFile_, bytes_);
					}
				}
			}
			catch (Exception e) {
				error_ = e.Message;
			}
			done_ = true;
		}

		// A local folder is served packed as a bundle (a ustar archive of its files), as the CDN would serve it.
		static byte[] Pack(string dir)
		{
			MemoryStream ms = new MemoryStream();
			foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
				byte[] data = File.ReadAllBytes(f), h = new byte[512];
				Encoding.UTF8.GetBytes(f.Substring(dir.Length).TrimStart('/')).CopyTo(h, 0);
				Encoding.ASCII.GetBytes("0000644\0" + "0000000\0" + "0000000\0" + Convert.ToString(data.Length, 8).PadLeft(11, '0') + "\0" + "00000000000\0" + "        0").CopyTo(h, 100);
				Encoding.ASCII.GetBytes("ustar\000").CopyTo(h, 257);
				int sum = 0;
				foreach (byte x in h) sum += x;
				Encoding.ASCII.GetBytes(Convert.ToString(sum, 8).PadLeft(6, '0') + "\0 ").CopyTo(h, 148);
				ms.Write(h, 0, 512);
				ms.Write(data, 0, data.Length);
				ms.Write(new byte[(512 - data.Length % 512) % 512], 0, (512 - data.Length % 512) % 512);
			}
			ms.Write(new byte[1024], 0, 1024);
			return ms.ToArray();
		}

		public string url { get { return url_; } }
		public bool isDone { get { return done_; } }
		public float progress { get { return done_ ? 1f : total_ > 0 ? (float)got_ / total_ : 0f; } }
		public string error { get { return done_ ? error_ : null; } }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return Assets.Text(bytes_); } }
		public Dictionary<string, string> responseHeaders { get { return headers_; } }

		// The downloaded bytes read as a bundle (once).
		public AssetBundle assetBundle
		{
			get
			{
				if (!bundleRead_ && done_ && error_ == null) {
					bundleRead_ = true;
					bundle_ = AssetBundle.FromBytes(bytes_);
				}
				return bundle_;
			}
		}

		public void Dispose()
		{
			if (!done_ && req_ != null) req_.Abort();
		}

		// A bundle is kept in persistentDataPath/Cache under its url and version; the crc is not checked.
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
		{
			string name = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
			return new WWW(url, null, null, Path.Combine(Path.Combine(Application.persistentDataPath, "Cache"), name + "_" + version));
		}

		// Unity's form: UTF-8, space as '+', lower-case hex, the reserved characters escaped.
		public static string EscapeURL(string s)
		{
			StringBuilder b = new StringBuilder();
			foreach (byte c in Encoding.UTF8.GetBytes(s)) {
				if (c == ' ') b.Append('+');
				else if (c < 32 || c > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)c) >= 0) b.Append('%').Append(c.ToString("x2"));
				else b.Append((char)c);
			}
			return b.ToString();
		}
	}
}
