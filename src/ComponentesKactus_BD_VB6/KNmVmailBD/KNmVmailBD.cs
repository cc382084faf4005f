/*
 * Exposes a remote service to COM callers by forwarding each call to a WCF channel proxy of type
 * IKNmVmailWCF and turning service exceptions into COMException. Set_Appserver must run first,
 * since the com field stays null until it builds the channel. ProgramLogin saves its input in
 * g_data_in. Later, InicializaServer rebuilds the channel and logs in again with that saved input;
 * several methods call it after a CommunicationException (AS_GetRecords and Progreso also after a
 * TimeoutException) and then retry the call once. Dispose closes the channel, or aborts it when it
 * is faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmVmailBD.ServiceReference;
using System.ServiceModel;
using Midas;

namespace KNmVmailBD
{

	/// <summary>
	/// COM contract for the gateway's own operations; the AS_ members the class also exposes come
	/// from IAppServer, not from this interface.
	/// </summary>
	[ComVisible(true)]
	[Guid("11956BAE-BCC5-45E1-87D2-9C8C6DBC1233")]
	public interface IVmailGateway
	{
		void Set_Appserver(string pStServidor, string pStPuerto);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
		int Procesar(object pDataIn, out object pDataOut, out string pStError);
		int Progreso(object pDataIn, out object pDataOut, out string pStError);
	}

	/// <summary>
	/// AutoDual gives COM clients both early and late binding to every public member, including the
	/// AS_ methods.
	/// </summary>
	[ProgId("KNmVmailBD.KNmVmail")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[Guid("D047BD1A-2827-479A-8BEB-5EA0254B15EC")]
	public class KNmVmail : IVmailGateway, IAppServer, IDisposable
	{
		/// <summary>
		/// Channel proxy built by Set_Appserver; each call to Set_Appserver replaces it.
		/// </summary>
		private IKNmVmailWCF com;
		/// <summary>
		/// Input of the last ProgramLogin call, replayed by InicializaServer when it logs in again.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Overwritten by each re-login in InicializaServer; no other code reads it.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
		/// the channel.
		/// </summary>
		private string g_Servidor;
		private string g_Puerto;
		/// <summary>
		/// Appended after the exception type name for timeout and, in some methods, communication
		/// failures, so the caller sees an expired-session notice instead of the raw message.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		public KNmVmail()
		{
		}

		/// <summary>
		/// Order matters: the channel must be rebuilt before login, because a failed channel cannot
		/// carry the login call. ProgramLogin returns 1 when it fails with a communication or
		/// timeout error, and that result becomes a COMException carrying the error text.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(g_Servidor, g_Puerto);
			if(this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new COMException(g_Txterror);
            
		} //END InicializaServer

		/// <summary>
		/// Stores the endpoint first so InicializaServer can rebuild the same connection later.
		/// </summary>
		public void Set_Appserver(string pStServidor, string pStPuerto)
		{
			g_Servidor = pStServidor;
			g_Puerto = pStPuerto;
			ServiceWrapper<IKNmVmailWCF> service = new ServiceWrapper<IKNmVmailWCF>(pStServidor, pStPuerto);
			com = service.Channel;						
		} // END Set_Appserver

		private void OnChannelFaulted(object sender, System.EventArgs e)
		{
			
		}//END OnChannelFaulted

		/// <summary>
		/// On CommunicationException it logs in again and retries once. The retry sits outside the
		/// try, so a second failure leaves the method as its original exception type.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object result;

			try
			{
				result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result becomes DBNull.Value so the COM caller receives a Null variant
				// instead of an empty object.
				if(result == null)
					return DBNull.Value;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException) 
			{
				InicializaServer();
				result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if(result == null)
					return DBNull.Value;
				return result;
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch(Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Unlike most methods, this one also retries after a TimeoutException, with the same
		/// login-and-retry path as for a CommunicationException.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{

			// Normalizes COM inputs before the call: a null CommandText becomes "", and a DBNull
			// Params becomes "".
			if(CommandText == null)
				CommandText = "";
			if(Params is DBNull)
				Params = "";
			object[] varData;
			// The service needs an object[], so a scalar is wrapped. For example, Params = 5 is
			// sent as {5}, and a DBNull is sent as {""}.
			if(Params is object[])
				varData = (object[])Params;
			else{
				varData = new object[1];
				varData[0] = Params;
				
			}
			try
			{
				object res;
				res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varData, ref OwnerData);
			
				// Params is always handed back as "", whatever the service wrote into varData.
				Params = "";
				return res;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				object res;
				res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varData, ref OwnerData);
			
				Params = "";
				return res;
			}
			catch (System.TimeoutException)
			{
				InicializaServer();
				object res;
				res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varData, ref OwnerData);
			
				Params = "";
				return res;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// A DBNull Data is sent as {""}. Any other value that is not an object[] fails the cast
		/// before the try, so that failure does not become a COMException.
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] varData;
			if (!(Data is DBNull))
				varData = (object[])Data;
			else
			{
				varData = new object[1];
				varData[0] = "";
			}

			try
			{
				return com.AS_DataRequest(ProviderName, varData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();				
				return com.AS_DataRequest(ProviderName, varData);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Same pattern: fault messages pass through, communication failures trigger one re-login
		/// and retry, and timeouts report the session message.
		/// </summary>
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}			
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.TimeoutException  ex)
			{
				throw new COMException(ex.GetType().FullName + this.Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		
		/// <summary>
		/// The Row value and OwnerData are passed to the service unchanged, with no normalization.
		/// </summary>
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		
		/// <summary>
		/// No retry here: a communication failure is rethrown as a COMException carrying only its
		/// own message.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		
		/// <summary>
		/// Login status goes to callers as the return value; in this method only FaultException and
		/// unexpected errors throw.
		/// </summary>
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Saved before the cast, so even input that fails the cast becomes the data that
				// InicializaServer will replay.
				g_data_in=p_data_in;
				object[] varData = (object[])p_data_in;
				object[] varDataOut;
				int iresult = com.ProgramLogin(varData, out varDataOut, out p_txtError);
				p_data_out = varDataOut;						
				return iresult;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Communication and timeout failures are reported through the return value 1 with
				// the error text, which InicializaServer checks, instead of being thrown.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 1;
			}
			catch (System.TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 1;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message);
			}
			
		} //END ProgramLogin
		
		/// <summary>
		/// A DBNull input is sent as {""}. Communication failures are not retried and are reported
		/// with the session-timeout message.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] varData;
			if(pDataIN is DBNull)
			{
				varData = new object[1];
				varData[0] = "";
			}
			else
				varData = (object[])pDataIN;
			try
			{
				object[] varDataOut;
				int iresult = com.Generic(varData, out varDataOut);
				pDataOUT = varDataOut;
				return iresult;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName +  Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		} //END Generic
		
		/// <summary>
		/// Every error message built here separates the type name from the text with two spaces.
		/// </summary>
		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END BuscarFechaServidor

		/// <summary>
		/// No retry; every failure reaches the caller as a COMException.
		/// </summary>
		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END ActualizarSalidas
		
		/// <summary>
		/// pArrPrograma must be an object[]. A failed cast is caught by the general handler and
		/// reported with its exception type name.
		/// </summary>
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] varData = (object[])pArrPrograma;
				object[] varDataOut;
				com.BuscarPathProgramaArreglo(varData, pStParams, pStTipUsua, pStCodUsua, out varDataOut);
				pDataOUT = varDataOut;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END BuscarPathProgramaArreglo
		
		/// <summary>
		/// Returns the service's integer unchanged; failures follow the same no-retry mapping as
		/// ActualizarSalidas.
		/// </summary>
		public int GenerarRMT(object pDataIN)
		{
			try
			{
				object[] varData = (object[])pDataIN;
				return com.GenerarRMT(varData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END GenerarRMT
		
		/// <summary>
		/// Same no-retry error mapping as GenerarRMT, with no result returned.
		/// </summary>
		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] varData = (object[])pDataIN;
				com.AsignaEmpresa(varData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END AsignaEmpresa
			
		/// <summary>
		/// On CommunicationException it logs in again and repeats the cast and the call once;
		/// timeouts are not retried.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] varData = (object[])pDataIN;
				object[] varDataOut;
				int result = com.EjecutarSQL(varData, out varDataOut, out pStError);
				pDataOUT = varDataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				object[] varData = (object[])pDataIN;
				object[] varDataOut;
				int result = com.EjecutarSQL(varData, out varDataOut, out pStError);
				pDataOUT = varDataOut;
				return result;
			}
			catch (System.TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END EjecutarSQL
		
		/// <summary>
		/// Communication and timeout failures return 0, with pDataOut set to 0 and the message in
		/// pStError. This differs from ProgramLogin, which returns 1 in the same cases.
		/// </summary>
		public int Procesar(object pDataIn, out object pDataOut, out string pStError)
		{
			try
			{
				object[] varData = (object[])pDataIn;
				object[] varDataOut;
				int result = com.Procesar(varData, out varDataOut, out pStError);
				pDataOut = varDataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				pDataOut = 0;
				pStError = ex.Message;
				return 0;
			}
			catch (System.TimeoutException ex)
			{
				pDataOut = 0;
				pStError = ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " +  ex.Message);
			}
		} //END Procesar
		
		/// <summary>
		/// Retries once after a CommunicationException or a TimeoutException, each time after
		/// InicializaServer has logged in again.
		/// </summary>
		public int Progreso(object pDataIn, out object pDataOut, out string pStError)
		{
			try
			{
				object[] varData = (object[])pDataIn;
				object[] varDataOut;
				int result = com.Progreso(varData, out varDataOut, out pStError);
				pDataOut = varDataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				object[] varData = (object[])pDataIn;
				object[] varDataOut;
				int result = com.Progreso(varData, out varDataOut, out pStError);
				pDataOut = varDataOut;
				return result;
			}
			catch (System.TimeoutException )
			{
				this.InicializaServer();
				object[] varData = (object[])pDataIn;
				object[] varDataOut;
				int result = com.Progreso(varData, out varDataOut, out pStError);
				pDataOut = varDataOut;
				return result;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		} //END Progreso

		
		/// <summary>
		/// A faulted channel is aborted because Close would throw on it. If Close itself fails with
		/// a CommunicationException, the channel is aborted instead, so the underlying connection
		/// is always torn down.
		/// </summary>
		public void Dispose()
		{			
			if (com != null)
			{
				try
				{
					if(((IClientChannel)com).State == CommunicationState.Faulted)
						((IClientChannel)com).Abort();
					else((IClientChannel)com).Close();
				}
				catch (CommunicationException)
				{
					((IClientChannel)com).Abort();
				}
			}
		} //END Dispose
	}
}
