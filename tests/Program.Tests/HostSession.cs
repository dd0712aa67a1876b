using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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
		// Every session gets a fresh temp folder unless one is given. Passing the same folder
		// again replays a restart with saved PlayerPrefs.
		PrefsFolder = prefsFolder ?? Directory.CreateTempSubdirectory("prefs").FullName;
		DataFolder = dataFolder;
	}

	// Starts the program, types the lines, and returns all it printed.
	public string Run(params string[] lines)
	{
		// Set at every Run, since another session may have changed them in between.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", PrefsFolder);
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder ?? RepoAssets());
		// Network, runtime and card library are all reset, so each Run starts like a fresh
		// program.
		Mirror.NetworkServer.Shutdown();
		Mirror.NetworkClient.Shutdown();
		Runtime.Reset();
		ResetCardLibrary();
		TextWriter oldOut = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// Console.Out is restored even if Host.Run throws.
		try { Host.Run(new StringReader(string.Join("\n", lines))); }
		finally { Console.SetOut(oldOut); }
		return output.ToString();
	}

	// A copy of src/Assets that a test may change.
	public static string CopyOfData()
	{
		string source = RepoAssets();
		string copy = Directory.CreateTempSubdirectory("assets").FullName;
		// Folders are created first, so every File.Copy has its target folder.
		foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
			Directory.CreateDirectory(dir.Replace(source, copy));
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			File.Copy(file, file.Replace(source, copy));
		return copy;
	}

	// CardLibrary reads the card sets once per program: its caches (static) are emptied as at a fresh start.
	static void ResetCardLibrary()
	{
		const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
		foreach (string list in new[] { "allSeries", "allSeriesFolders", "renamedCardIDs", "commonEffects", "altArtLoadedPrefixes" })
			((IList)typeof(CardLibrary).GetField(list, statics).GetValue(null)).Clear();
		// With setupDone false, the next start reads the card sets again.
		typeof(CardLibrary).GetField("setupDone", statics).SetValue(null, false);
	}

	// The repo's src/Assets (the tests run from an output folder that may lie outside the repo).
	static string RepoAssets([CallerFilePath] string here = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src", "Assets"));
}
