// Stands in for the maker's update-check web service: GET /?app=<app>&version=<ver> answers
// "OK\n<newest version>\n<url>" or "ERROR: <text>", from versions.ini.
// Usage: mono versionchecker.exe [port (default 8731)] [path of versions.ini]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

static class Program {
	static int Main(string[] args) {
		int port = 8731;
		string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versions.ini");
		foreach (string a in args) {
			int p;
			if (int.TryParse(a, out p)) port = p; else data = a;
		}
		var apps = Load(data);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("versionchecker listening on http://127.0.0.1:" + port + "/ with " + apps.Count + " application(s) from " + data);
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			string app = ctx.Request.QueryString["app"], reply;
			Dictionary<string, string> entry;
			if (ctx.Request.Url.AbsolutePath.StartsWith("/download/")) {
				ctx.Response.StatusCode = 404;
				reply = "ERROR: downloads are not served here";
			} else if (string.IsNullOrEmpty(app))
				reply = "ERROR: missing parameter app";
			else if (!apps.TryGetValue(app, out entry) || !entry.ContainsKey("version"))
				reply = "ERROR: unknown application " + app;
			else
				reply = "OK\n" + entry["version"] + "\n" + (entry.ContainsKey("url") ? entry["url"] + "\n" : "");
			byte[] body = Encoding.UTF8.GetBytes(reply);
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}

	// Reads "[app]" sections of "key=value" lines; ';' and '#' start comments.
	static Dictionary<string, Dictionary<string, string>> Load(string path) {
		var apps = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> cur = null;
		foreach (string raw in File.ReadAllLines(path)) {
			string line = raw.Trim();
			if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
			if (line[0] == '[' && line.EndsWith("]"))
				apps[line.Substring(1, line.Length - 2).Trim()] = cur = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			else if (cur != null && line.IndexOf('=') > 0)
				cur[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
		}
		return apps;
	}
}
