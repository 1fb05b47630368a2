// Stand-in for the game's server, run alone: `dotnet run --project stubs/GameServer [port]`
// (port from the first argument, else GAME_SERVER_PORT, else 8080); point http_proxy at it.
using System;

namespace GameServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			using (Server s = Server.Start(string.IsNullOrEmpty(port) ? 8080 : int.Parse(port))) {
				Console.WriteLine("Game server stand-in on http://127.0.0.1:" + s.Port + " (set http_proxy to it)");
				s.WaitForShutdown();
			}
		}
	}
}
