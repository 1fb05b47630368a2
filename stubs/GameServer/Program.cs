// Stand-in for the game's server, run alone: `dotnet run --project stubs/GameServer [port]`
// (port from the first argument, else 8080); point http_proxy at it.
using System;

namespace GameServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			using (Server s = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 8080)) {
				Console.WriteLine("Game server stand-in on http://127.0.0.1:" + s.Port + " (set http_proxy to it)");
				s.WaitForShutdown();
			}
		}
	}
}
