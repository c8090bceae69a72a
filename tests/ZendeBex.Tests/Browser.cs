using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeBex.Tests
{
	// A page as the browser got it: its address, status, text and the values its form would post.
	public class WebPage
	{
		public string Url;
		public int Status;
		public string Html;
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public Dictionary<string, string> Buttons = new Dictionary<string, string>();

		// The posted name of the field or button whose ID is given (ctl00$ContentPlaceHolder1$tbName for "tbName").
		public string Name(string id)
		{
			return Form.Keys.Concat(Buttons.Keys).FirstOrDefault(k => k == id || k.EndsWith("$" + id))
				?? throw new KeyNotFoundException("no field " + id + " on " + Url);
		}
	}

	// Drives the running site like a browser: keeps cookies, follows redirects and posts forms back.
	public class Browser
	{
		public static string BaseUrl = "http://127.0.0.1:8080/";
		readonly CookieContainer _cookies = new CookieContainer();
		// The Host header to send instead of BaseUrl's (a hosted instance: "name.localhost:8080").
		public string Host;
		static int _counter;

		public static string Unique(string prefix)
		{
			return prefix + " " + DateTime.Now.ToString("HHmmss") + "-" + (++_counter);
		}

		public static Browser SignIn(string user = "admin", string password = "admin")
		{
			var b = new Browser();
			var p = b.Get("Login.aspx");
			p = b.Submit(p, p.Name("btnLogin"), (p.Name("tbUsername"), user), (p.Name("tbPassword"), password));
			Assert.DoesNotContain("Login.aspx", p.Url);
			return b;
		}

		public WebPage Get(string path)
		{
			return Send("GET", path, null, null);
		}

		// Posts the page's form with all its fields, the given overrides and the pressed button.
		public WebPage Submit(WebPage page, string button, params (string name, string value)[] fields)
		{
			var form = Fill(page, fields);
			if (button != null)
				form[button] = page.Buttons.TryGetValue(button, out var caption) && caption != "" ? caption : "x";
			return Send("POST", page.Url, Encode(form), "application/x-www-form-urlencoded");
		}

		// What __doPostBack(target, argument) posts.
		public WebPage PostBack(WebPage page, string eventTarget, string eventArgument = "", params (string name, string value)[] fields)
		{
			var form = Fill(page, fields);
			form["__EVENTTARGET"] = eventTarget;
			form["__EVENTARGUMENT"] = eventArgument;
			return Send("POST", page.Url, Encode(form), "application/x-www-form-urlencoded");
		}

		// Posts the page's form as multipart with one file.
		public WebPage Upload(WebPage page, string button, string fileField, string fileName, byte[] content, params (string name, string value)[] fields)
		{
			var form = Fill(page, fields);
			if (button != null)
				form[button] = page.Buttons.TryGetValue(button, out var caption) && caption != "" ? caption : "x";
			string boundary = "----crmtest" + Guid.NewGuid().ToString("N");
			var body = new MemoryStream();
			void Write(string s) { var bytes = Encoding.UTF8.GetBytes(s); body.Write(bytes, 0, bytes.Length); }
			foreach (var kv in form)
				Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
			Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName +
				"\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(content, 0, content.Length);
			Write("\r\n--" + boundary + "--\r\n");
			return Send("POST", page.Url, body.ToArray(), "multipart/form-data; boundary=" + boundary);
		}

		// A plain request; returns the response text.
		public string Raw(string method, string path, string body = null, string contentType = null)
		{
			return Send(method, path, body == null ? null : Encoding.UTF8.GetBytes(body), contentType).Html;
		}

		// The response body as bytes (a picture, a file), in this browser's session.
		public byte[] Download(string path)
		{
			var req = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseUrl), path));
			req.CookieContainer = _cookies;
			if (Host != null) req.Host = Host;
			using (var resp = req.GetResponse())
			using (var ms = new MemoryStream())
			{
				resp.GetResponseStream().CopyTo(ms);
				return ms.ToArray();
			}
		}

		static Dictionary<string, string> Fill(WebPage page, (string name, string value)[] fields)
		{
			var form = new Dictionary<string, string>(page.Form);
			foreach (var f in fields)
			{
				if (f.value == null) form.Remove(f.name);
				else form[f.name] = f.value;
			}
			return form;
		}

		static byte[] Encode(Dictionary<string, string> form)
		{
			return Encoding.UTF8.GetBytes(string.Join("&", form.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? ""))));
		}

		WebPage Send(string method, string url, byte[] body, string contentType)
		{
			var uri = new Uri(new Uri(BaseUrl), url);
			for (int hop = 0; ; hop++)
			{
				var req = (HttpWebRequest)WebRequest.Create(uri);
				req.Method = method;
				req.CookieContainer = _cookies;
				req.AllowAutoRedirect = false;
				if (Host != null) req.Host = Host;
				req.Timeout = 120000;
				if (body != null)
				{
					req.ContentType = contentType;
					using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
				}
				HttpWebResponse resp;
				try { resp = (HttpWebResponse)req.GetResponse(); }
				catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
				using (resp)
				{
					int status = (int)resp.StatusCode;
					if (status >= 300 && status < 400 && hop < 10)
					{
						uri = new Uri(uri, resp.Headers["Location"]);
						method = "GET"; body = null;
						continue;
					}
					string text;
					using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) text = r.ReadToEnd();
					var page = new WebPage { Url = uri.ToString(), Status = status, Html = text };
					ParseForm(page);
					return page;
				}
			}
		}

		static string Attr(string tag, string name)
		{
			var m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);
			return m.Success ? WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
		}

		// The fields a browser would post: inputs, checked boxes, selected options, text areas; buttons apart.
		static void ParseForm(WebPage page)
		{
			string html = page.Html;
			var form = page.Form;
			foreach (Match m in Regex.Matches(html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
			{
				string name = Attr(m.Value, "name");
				if (name == null) continue;
				string type = (Attr(m.Value, "type") ?? "text").ToLower();
				string value = Attr(m.Value, "value") ?? "";
				if (type == "submit" || type == "image" || type == "button")
				{
					page.Buttons[name] = value;
					continue;
				}
				if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, "\\schecked", RegexOptions.IgnoreCase))
					continue;
				if (type == "checkbox" && Attr(m.Value, "value") == null) value = "on";
				if (type == "file") continue;
				form[name] = value;
			}
			foreach (Match m in Regex.Matches(html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				string name = Attr(m.Groups[1].Value, "name");
				if (name != null) form[name] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
			}
			foreach (Match m in Regex.Matches(html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				string name = Attr(m.Groups[1].Value, "name");
				if (name == null) continue;
				var options = Regex.Matches(m.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase).Cast<Match>().ToList();
				var chosen = options.FirstOrDefault(o => Regex.IsMatch(o.Value, "\\sselected", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
				if (chosen != null) form[name] = Attr(chosen.Value, "value") ?? "";
			}
		}
	}

	// The site's database, for setting up and checking what a job left behind.
	public static class Db
	{
		public static string ConnectionString = "Server=127.0.0.1;Port=3307;Database=zendebex;User ID=crm;Password=crm;Allow User Variables=true;Convert Zero Datetime=true";

		static MySqlCommand Command(MySqlConnection conn, string sql, (string name, object value)[] args)
		{
			var cmd = new MySqlCommand(sql, conn);
			foreach (var a in args) cmd.Parameters.AddWithValue("@" + a.name, a.value ?? DBNull.Value);
			return cmd;
		}

		public static object Scalar(string sql, params (string name, object value)[] args)
		{
			using (var conn = new MySqlConnection(ConnectionString))
			{
				conn.Open();
				var o = Command(conn, sql, args).ExecuteScalar();
				return o == DBNull.Value ? null : o;
			}
		}

		public static int Exec(string sql, params (string name, object value)[] args)
		{
			using (var conn = new MySqlConnection(ConnectionString))
			{
				conn.Open();
				return Command(conn, sql, args).ExecuteNonQuery();
			}
		}
	}

	// The mails the local SMTP sink kept, one file each.
	public static class MailSink
	{
		public static string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".run", "mail"));

		public static string[] Messages()
		{
			return Directory.Exists(Folder)
				? Directory.GetFiles(Folder).OrderBy(f => File.GetLastWriteTimeUtc(f)).Select(File.ReadAllText).ToArray()
				: new string[0];
		}

		public static void Clear()
		{
			if (Directory.Exists(Folder))
				foreach (var f in Directory.GetFiles(Folder)) File.Delete(f);
		}

		// Waits up to 20 seconds for a mail containing the text (mail is sent in the background).
		public static string WaitFor(string text)
		{
			for (int i = 0; i < 40; i++)
			{
				var m = Messages().FirstOrDefault(x => x.Contains(text));
				if (m != null) return m;
				System.Threading.Thread.Sleep(500);
			}
			return null;
		}
	}
}
