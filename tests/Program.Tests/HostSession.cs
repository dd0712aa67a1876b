using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the host in this process as a user would: typed lines in, printed lines out.
// Each session gets its own PlayerPrefs folder (persistentDataPath) unless one is handed in, so a restart can be played.
public class HostSession
{
	public string PrefsFolder { get; }
	public string DataFolder { get; }

	public HostSession(string prefsFolder = null, string dataFolder = null)
	{
		PrefsFolder = prefsFolder ?? Directory.CreateTempSubdirectory("prefs").FullName;
		DataFolder = dataFolder;
	}

	// Starts the program, types the lines, and returns all it printed.
	public string Run(params string[] lines)
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", PrefsFolder);
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder);
		Mirror.NetworkServer.Shutdown();
		Mirror.NetworkClient.Shutdown();
		Runtime.Reset();
		TextWriter oldOut = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { Host.Run(new StringReader(string.Join("\n", lines))); }
		finally { Console.SetOut(oldOut); }
		return output.ToString();
	}

	// A copy of src/Assets that a test may change.
	public static string CopyOfData()
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
		Runtime.Reset();
		string source = Application.dataPath;
		string copy = Directory.CreateTempSubdirectory("assets").FullName;
		foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
			Directory.CreateDirectory(dir.Replace(source, copy));
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			File.Copy(file, file.Replace(source, copy));
		return copy;
	}
}
