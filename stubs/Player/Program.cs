// Stand-in: the host's part, playing the engine for the start. Starts the game server stand-in on a
// loopback port, points the proxy setting at it (StartServer, which the tests use too), loads "boot"
// and runs frames, printing the log, until the game calls Application.Quit() or the frame count from
// the command line (default 3000) is reached.
// Saved data stays in UNITY_PERSISTENT_DATA_PATH (the engine stand-in's default if unset) between runs.
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
	static int Main(string[] args) {
		int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		using (GameServer.Server server = StartServer()) {
			Console.WriteLine("[player] game server stand-in on 127.0.0.1:" + server.Port + ", data in " + Application.persistentDataPath);

			Scenes.RegisterAll();
			SceneManager.LoadSceneAsync("boot", LoadSceneMode.Single);
			string shown = null;
			int frame = 0;
			while (frame < frames && !Host.QuitRequested) {
				Host.RunFrame();
				frame++;
				string now = SceneState();
				if (now != shown) {
					Console.WriteLine("[player] frame " + frame + ": " + now);
					shown = now;
				}
			}
			Console.WriteLine("[player] " + (Host.QuitRequested ? "the game quit" : "stopped") + " after " + frame + " frames");
		}
		return 0;
	}

	// The game server stand-in on a free loopback port, reached through the proxy setting as the game
	// reaches its real server, with the game's server choices (Define.*server_dir) set to it.
	public static GameServer.Server StartServer() {
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		GameServer.Server server = GameServer.Server.Start(port);
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		Define.server_dir = 1;
		Define.voice_server_dir = 1;
		Define.ab_server_dir = 1;
		return server;
	}

	// The active scene's name and the state of its "script" object's scene class.
	static string SceneState() {
		Scene scene = SceneManager.GetActiveScene();
		foreach (GameObject obj in scene.GetRootGameObjects()) {
			SceneBase script = obj.name == "script" ? obj.GetComponent<SceneBase>() : null;
			FieldInfo f = script == null ? null : script.GetType().GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
			if (f != null) {
				return scene.name + " " + f.GetValue(script);
			}
		}
		return scene.name;
	}
}
