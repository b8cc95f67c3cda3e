using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as the example does, with the content server stand-in serving a copy of stubs/ContentServer/www.
static class Play {
	public const int port = 18765;
	public static string www = folder();
	public static ContentServer server;

	static Play() {
		string top = AppContext.BaseDirectory;
		while(!Directory.Exists(Path.Combine(top, "stubs"))) top = Path.GetDirectoryName(top);
		string served = Path.Combine(top, "stubs/ContentServer/www");
		foreach(string f in Directory.GetFiles(served, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(www, Path.GetRelativePath(served, f));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(f, copy);
		}
		Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:"+port);
		server = new ContentServer(port, www);
	}

	public static string folder() {
		string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return d;
	}

	// a new install: an empty data folder and an unpaid account
	public static string install() {
		GoogleIAB.account.Clear();
		return folder();
	}

	// a run of the program on a data folder: Awake, then the first frame (Start)
	public static Context start(string data) {
		Engine.reset();
		GoogleIABManager.reset();
		Time.timeScale = 1;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.persistentDataPath = data;
		Context ctx = new GameObject("Context").AddComponent<Context>();
		Engine.frame();
		return ctx;
	}

	public static bool frames(Func<bool> done) {
		for(int i = 0; i < 600 && !done(); i++) Engine.frame();
		return done();
	}

	public static int index(GameItem[] items, string id) {
		return Array.FindIndex(items, it => it.productIdentifier == id);
	}
}
