// Stand-in for the content server (appcontent.example, simcontent.example), which can't be had here:
// serves the files of a folder by host and path (folder/host/path), 404 where there is none.
// The game reaches it as its HTTP proxy, through the setting HTTP_PROXY=http://127.0.0.1:PORT.
// Usage: ContentServer PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Threading;

public class ContentServer {
	private HttpListener listener = new HttpListener();

	public ContentServer(int port, string folder) {
		listener.Prefixes.Add("http://*:"+port+"/");
		listener.Start();
		Thread serving = new Thread(() => serve(folder));
		serving.IsBackground = true;
		serving.Start();
	}

	private void serve(string folder) {
		while(listener.IsListening) {
			HttpListenerContext c;
			try {
				c = listener.GetContext();
			} catch(Exception) {
				return;
			}
			string file = Path.Combine(folder, c.Request.Url.Host+c.Request.Url.AbsolutePath);
			if(File.Exists(file)) c.Response.OutputStream.Write(File.ReadAllBytes(file));
			else c.Response.StatusCode = 404;
			c.Response.Close();
		}
	}

	public void stop() {
		listener.Close();
	}

	static void Main(string[] args) {
		new ContentServer(int.Parse(args[0]), args[1]);
		Console.WriteLine("content server on port "+args[0]+" serving "+args[1]);
		Thread.Sleep(Timeout.Infinite);
	}
}
