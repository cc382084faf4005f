/*
 * Logs in at host args[0], port args[1] with args[2] and args[3], prints the result, and exits
 * with 1 if it is 1; otherwise prints the server date and provider names.
 */
using System;
using KNmVmailBD;

namespace Cliente
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			KNmVmail kactus = new KNmVmail();
			kactus.Set_Appserver(args[0], args[1]);
			object pDataOUT;
			string pStError;
			int resultado = kactus.ProgramLogin(new object[] { args[2], args[3] }, out pDataOUT, out pStError);
			Console.WriteLine(resultado + " " + pStError);
			if (resultado == 1)
			{
				kactus.Dispose();
				return 1;
			}
			Console.WriteLine(kactus.BuscarFechaServidor());
			Console.WriteLine(kactus.AS_GetProviderNames());
			kactus.Dispose();
			return 0;
		}
	}
}
