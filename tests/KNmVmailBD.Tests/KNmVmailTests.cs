/*
 * Runs KNmVmail against an in-process Servidor on loopback, a new one for each test, since xUnit
 * builds a class instance per test and then calls Dispose. Conectar also logs in, which the server
 * requires before any call but ProgramLogin. ServidorDemorado stalls the server by holding its
 * registros lock from the test thread.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmVmailWCF;
using Midas;
using Xunit;

namespace KNmVmailBD.Tests
{
	public class KNmVmailTests : IDisposable
	{
		private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back through Port.
		/// </summary>
		private Servidor servidor = new Servidor(0, 600);

		public void Dispose()
		{
			servidor.Stop();
		}

		private static KNmVmail Crear(Servidor servidor)
		{
			KNmVmail kactus = new KNmVmail();
			kactus.Set_Appserver("localhost", servidor.Port.ToString());
			return kactus;
		}

		private static KNmVmail Conectar(Servidor servidor)
		{
			KNmVmail kactus = Crear(servidor);
			object pDataOUT;
			string pStError;
			Assert.Equal(0, kactus.ProgramLogin(new object[] { "pepe", "clave" }, out pDataOUT, out pStError));
			return kactus;
		}

		[Fact]
		public void ProgramLoginYBuscarFechaServidor()
		{
			KNmVmail kactus = Crear(servidor);
			object pDataOUT;
			string pStError;
			// An empty user is refused with code 1, and the same client can still log in
			// afterwards.
			Assert.Equal(1, kactus.ProgramLogin(new object[] { "", "clave" }, out pDataOUT, out pStError));
			Assert.Equal("Usuario no válido", pStError);
			Assert.Equal(0, kactus.ProgramLogin(new object[] { "pepe", "clave" }, out pDataOUT, out pStError));
			Assert.Equal(new object[] { "pepe" }, pDataOUT);
			Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			kactus.Dispose();
		}

		[Fact]
		public void AppServerGuardaRegistrosPorEmpresaYProveedor()
		{
			KNmVmail kactus = Conectar(servidor);
			IAppServer appServer = kactus;
			// Records are kept per company, shared by every session of this server, then per
			// provider.
			kactus.AsignaEmpresa(new object[] { "Empresa1" });
			object OwnerData = null;
			int ErrorCount;
			Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", "uno", 0, out ErrorCount, ref OwnerData));
			Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", "dos", 0, out ErrorCount, ref OwnerData));
			Assert.Equal(0, ErrorCount);
			object Params = DBNull.Value;
			int RecsOut;
			// A negative Count returns all of the provider's records in the order they were added.
			Assert.Equal(new object[] { "uno", "dos" }, appServer.AS_GetRecords("Empleados", -1, out RecsOut, 0, null, ref Params, ref OwnerData));
			Assert.Equal(2, RecsOut);
			// The server hands Params back as it received it, so turning DBNull.Value into an
			// empty string is the client's doing.
			Assert.Equal("", Params);
			Assert.Equal("Empleados", appServer.AS_GetProviderNames());
			// AS_Execute stores CommandText as one more record of the provider, so it comes third.
			appServer.AS_Execute("Empleados", "DELETE FROM Empleados", ref Params, ref OwnerData);
			Assert.Equal(new object[] { "uno", "dos", "DELETE FROM Empleados" }, appServer.AS_GetRecords("Empleados", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
			kactus.AsignaEmpresa(new object[] { "Empresa2" });
			Assert.Equal(new object[0], appServer.AS_GetRecords("Empleados", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
		}

		[Fact]
		public void LlamadasConservanSusDatos()
		{
			KNmVmail kactus = Crear(servidor);
			// Before login the server refuses every call but ProgramLogin, and its message becomes
			// the COMException message.
			Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kactus.ActualizarSalidas("KNm001")).Message);
			kactus = Conectar(servidor);
			kactus.ActualizarSalidas("KNm001");
			object[] datos = new object[] { "a", 1 };
			object OwnerData = "dueño";
			object pDataOUT;
			string pStError;
			// The server returns Data unchanged, so the client sends DBNull.Value as an array
			// holding one empty string.
			Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("P", DBNull.Value));
			Assert.Equal("dueño", kactus.AS_GetParams("P", ref OwnerData));
			Assert.Equal(datos, kactus.AS_RowRequest("P", datos, 0, ref OwnerData));
			// Generic returns the length of the array it gets; DBNull.Value again arrives as one
			// element, hence 1.
			Assert.Equal(1, kactus.Generic(DBNull.Value, out pDataOUT));
			Assert.Equal(2, kactus.Generic(datos, out pDataOUT));
			Assert.Equal(datos, pDataOUT);
			kactus.BuscarPathProgramaArreglo(datos, "p", "t", "u", out pDataOUT);
			Assert.Equal(new object[] { "a", 1, "p", "t", "u" }, pDataOUT);
			// EjecutarSQL, Procesar and Progreso all end in Generic: they return the length, 2,
			// and echo the array.
			Assert.Equal(2, kactus.EjecutarSQL(datos, out pDataOUT, out pStError));
			Assert.Equal(datos, pDataOUT);
			Assert.Equal(2, kactus.Procesar(datos, out pDataOUT, out pStError));
			Assert.Equal(datos, pDataOUT);
			Assert.Equal(2, kactus.Progreso(datos, out pDataOUT, out pStError));
			Assert.Equal(datos, pDataOUT);
			Assert.Equal(2, kactus.GenerarRMT(datos));
		}

		[Fact]
		public void ErrorDelServidorEsCOMException()
		{
			KNmVmail kactus = Conectar(servidor);
			Assert.Equal("Sin datos para el RMT", Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[0])).Message);
		}

		[Fact]
		public void SesionInactivaSeIniciaDeNuevoOSeInforma()
		{
			Servidor inactivo = new Servidor(0, 1);
			KNmVmail sql = Conectar(inactivo);
			KNmVmail registros = Conectar(inactivo);
			KNmVmail generic = Conectar(inactivo);
			KNmVmail fecha = Conectar(inactivo);
			KNmVmail ocioso = Conectar(inactivo);
			// Longer than the one-second idle limit, so the server closes all five connections
			// before the calls below.
			Thread.Sleep(2500);
			object pDataOUT;
			string pStError;
			// On a dropped connection EjecutarSQL reports failure through code 1 instead of
			// throwing.
			Assert.Equal(1, sql.EjecutarSQL(new object[] { "x" }, out pDataOUT, out pStError));
			object Params = DBNull.Value;
			object OwnerData = null;
			int RecsOut;
			// AS_GetRecords returns an empty array rather than throwing; provider P has no records
			// on this server.
			Assert.Equal(new object[0], registros.AS_GetRecords("P", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
			Assert.Contains(Inactividad, Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out pDataOUT)).Message);
			Assert.Contains(Inactividad, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
			generic.Dispose();
			// ocioso made no call; disposing it after the drop must not throw, or the test fails.
			ocioso.Dispose();
			inactivo.Stop();
		}

		/// <summary>
		/// Sets the client's operation timeout to one second through its private field com, then
		/// holds the registros lock of this class's servidor for 2.5 seconds, so the client must be
		/// connected to that server. Responder invokes each service method under that lock, so the
		/// call waits past the timeout. Returns the exception the call ended with, or null.
		/// </summary>
		private async Task<Exception> ServidorDemorado(KNmVmail kactus, Func<object> llamada)
		{
			((IContextChannel)typeof(KNmVmail).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus)).OperationTimeout = TimeSpan.FromSeconds(1);
			object registros = typeof(Servidor).GetField("registros", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servidor);
			Task<object> tarea;
			lock (registros)
			{
				tarea = Task.Run(llamada);
				Thread.Sleep(2500);
			}
			return await Record.ExceptionAsync(() => tarea);
		}

		[Fact]
		public async Task TimeoutNoReenviaLaLlamada()
		{
			KNmVmail kactus = Conectar(servidor);
			object OwnerData = null;
			int ErrorCount;
			Assert.IsType<COMException>(await ServidorDemorado(kactus, () => kactus.AS_ApplyUpdates("Lento", "uno", 0, out ErrorCount, ref OwnerData)));
			object Params = DBNull.Value;
			int RecsOut;
			// uno appears once, so the timed-out call was not sent again, and the same client
			// still works.
			Assert.Equal(new object[] { "uno" }, kactus.AS_GetRecords("Lento", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
			KNmVmail sql = Conectar(servidor);
			object pDataOUT;
			string pStError;
			// EjecutarSQL throws on a timeout, unlike the idle drop, where it returned 1.
			Assert.IsType<COMException>(await ServidorDemorado(sql, () => sql.EjecutarSQL(new object[] { "x" }, out pDataOUT, out pStError)));
		}

		[Fact]
		public void SinServidorProgramLoginDevuelveElErrorDeConexion()
		{
			KNmVmail kactus = Crear(servidor);
			string port = servidor.Port.ToString();
			servidor.Stop();
			object pDataOUT;
			string pStError;
			// ProgramLogin returns 1 instead of throwing and puts the connection error in
			// pStError, which names the endpoint; with port 50000 it would contain
			// localhost:50000/KNmVmailWCF.
			Assert.Equal(1, kactus.ProgramLogin(new object[] { "pepe", "clave" }, out pDataOUT, out pStError));
			Assert.Contains("localhost:" + port + "/KNmVmailWCF", pStError);
		}
	}
}
