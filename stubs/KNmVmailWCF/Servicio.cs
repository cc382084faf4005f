// Stand-in for the Kactus application server: the KNmVmailWCF service of one session, answering each call from what it was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmVmailBD.ServiceReference;

namespace KNmVmailWCF
{
	public class Servicio : IKNmVmailWCF
	{
		private Dictionary<string, Dictionary<string, List<object>>> registros;
		private string empresa = "";

		public bool SesionIniciada { get; private set; }

		public Servicio(Dictionary<string, Dictionary<string, List<object>>> registros)
		{
			this.registros = registros;
		}

		private Dictionary<string, List<object>> Proveedores()
		{
			Dictionary<string, List<object>> proveedores;
			if (!registros.TryGetValue(empresa, out proveedores))
				registros[empresa] = proveedores = new Dictionary<string, List<object>>();
			return proveedores;
		}

		private List<object> Registros(string ProviderName)
		{
			Dictionary<string, List<object>> proveedores = Proveedores();
			List<object> lista;
			if (!proveedores.TryGetValue(ProviderName, out lista))
				proveedores[ProviderName] = lista = new List<object>();
			return lista;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Registros(ProviderName).Add(Delta);
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			List<object> lista = Registros(ProviderName);
			object[] records = lista.Take(Count >= 0 ? Count : lista.Count).ToArray();
			RecsOut = records.Length;
			return records;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Data;
		}

		public object AS_GetProviderNames()
		{
			return string.Join(",", Proveedores().Where(p => p.Value.Count > 0).Select(p => p.Key));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return OwnerData;
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return Row;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Registros(ProviderName).Add(CommandText);
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			string usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
			if (string.IsNullOrEmpty(usuario))
			{
				pDataOUT = new object[0];
				pStError = "Usuario no válido";
				return 1;
			}
			SesionIniciada = true;
			pDataOUT = new object[] { usuario };
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Console.WriteLine(pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			if (pDataIN.Length == 0)
				throw new InvalidOperationException("Sin datos para el RMT");
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			empresa = Convert.ToString(pDataIN[0]);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pStError = "";
			return Generic(pDataIN, out pDataOUT);
		}

		public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			return EjecutarSQL(pDataIn, out pDataOut, out pStError);
		}

		public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			return EjecutarSQL(pDataIn, out pDataOut, out pStError);
		}
	}
}
