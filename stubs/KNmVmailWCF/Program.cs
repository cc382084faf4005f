// Stand-in for the Kactus application server: starts KNmVmailWCF on 127.0.0.1:PORT.
using System;
using System.Threading;

namespace KNmVmailWCF
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
			int idleSeconds = args.Length > 1 ? int.Parse(args[1]) : 600;
			Servidor servidor = new Servidor(port, idleSeconds);
			Console.WriteLine("listening on " + servidor.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
