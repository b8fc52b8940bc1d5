// Stand-in for the game's web server: the entry point that runs Server on this machine until Ctrl+C (or the end of the process).
// Arguments, all optional: the address (default http://127.0.0.1:8787/, the game's own default), the settings file
// (default settings.json, made as {} when missing) and the sign-ups file (default signups.txt).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8787/";
			string settings = args.Length > 1 ? args[1] : "settings.json";
			string signUps = args.Length > 2 ? args[2] : "signups.txt";
			using (var server = new Server(url, settings, signUps))
			{
				server.Start();
				Console.WriteLine("game server at {0}: settings from {1}, sign-ups to {2}; Ctrl+C stops it", server.Url, Path.GetFullPath(settings), Path.GetFullPath(signUps));
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) =>
				{
					e.Cancel = true;
					stop.Set();
				};
				stop.Wait();
			}
			return 0;
		}
	}
}
