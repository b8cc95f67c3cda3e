// The engine's part: sets the stand-in's paths, creates the global Context (its Awake runs at once)
// and runs the frame loop until stopped, or for the frame count given on the command line.
using System.IO;
using UnityEngine;

Application.persistentDataPath = Path.GetFullPath("data");
Application.dataPath = Path.GetFullPath("Data");
Directory.CreateDirectory(Application.persistentDataPath);
new GameObject("Context").AddComponent<Context>();
Engine.run(args.Length > 0 ? int.Parse(args[0]) : 0);
