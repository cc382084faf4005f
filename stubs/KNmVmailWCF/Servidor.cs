// Stand-in for the Kactus application server: the net.tcp listener that hosts one Servicio a session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmVmailBD.ServiceReference;

namespace KNmVmailWCF
{
	public class Servidor
	{
		private const string Ns = "http://kactus";
		private TcpListener listener;
		private int idleMilliseconds;
		private Dictionary<string, Dictionary<string, List<object>>> registros = new Dictionary<string, Dictionary<string, List<object>>>();

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public Servidor(int port, int idleSeconds)
		{
			idleMilliseconds = idleSeconds * 1000;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Aceptar) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Aceptar()
		{
			try
			{
				while (true)
				{
					Socket socket = listener.AcceptSocket();
					new Thread(() => Atender(socket)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
			}
		}

		private void Atender(Socket socket)
		{
			socket.ReceiveTimeout = idleMilliseconds;
			NetworkStream stream = new NetworkStream(socket, true);
			MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
			BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
			Servicio servicio = new Servicio(registros);
			try
			{
				int record;
				while ((record = stream.ReadByte()) != 0x0C)
				{
					if (record == 0x00 || record == 0x01 || record == 0x03)
						Leer(stream, record == 0x00 ? 2 : 1);
					else if (record == 0x02)
						Leer(stream, LeerTamano(stream));
					else
						return;
				}
				stream.WriteByte(0x0B);
				while ((record = stream.ReadByte()) == 0x06)
				{
					Message request = encoder.ReadMessage(new ArraySegment<byte>(Leer(stream, LeerTamano(stream))), buffers, encoder.ContentType);
					ArraySegment<byte> reply = encoder.WriteMessage(Responder(servicio, request), int.MaxValue, buffers);
					List<byte> frame = new List<byte> { 0x06 };
					int size = reply.Count;
					for (; size >= 0x80; size >>= 7)
						frame.Add((byte)(size | 0x80));
					frame.Add((byte)size);
					frame.AddRange(reply);
					stream.Write(frame.ToArray());
				}
				if (record == 0x07)
					stream.WriteByte(0x07);
			}
			catch (IOException)
			{
				socket.LingerState = new LingerOption(true, 0);
			}
			finally
			{
				stream.Close();
			}
		}

		private static byte[] Leer(Stream stream, int size)
		{
			byte[] datos = new byte[size];
			stream.ReadExactly(datos);
			return datos;
		}

		private static int LeerTamano(Stream stream)
		{
			int size = 0;
			for (int shift = 0; ; shift += 7)
			{
				int b = stream.ReadByte();
				size |= (b & 0x7F) << shift;
				if (b < 0x80)
					return size;
			}
		}

		private static DataContractSerializer Serializador(Type tipo, string nombre)
		{
			if (tipo.IsByRef)
				tipo = tipo.GetElementType();
			return new DataContractSerializer(tipo, nombre, Ns, new Type[] { typeof(object[]) });
		}

		private Message Responder(Servicio servicio, Message request)
		{
			string action = request.Headers.Action;
			string op = action.Substring(action.LastIndexOf('/') + 1);
			Console.WriteLine(op);
			MethodInfo metodo = typeof(IKNmVmailWCF).GetMethod(op);
			ParameterInfo[] parametros = metodo.GetParameters();
			object[] valores = new object[parametros.Length];
			Message reply;
			try
			{
				XmlDictionaryReader reader = request.GetReaderAtBodyContents();
				reader.ReadStartElement(op, Ns);
				for (int i = 0; i < parametros.Length; i++)
				{
					if (!parametros[i].IsOut)
						valores[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(reader);
				}
				if (op != "ProgramLogin" && !servicio.SesionIniciada)
					throw new InvalidOperationException("Sesión no iniciada");
				object resultado;
				lock (registros)
					resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
				MemoryStream cuerpo = new MemoryStream();
				XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(cuerpo);
				writer.WriteStartElement(op + "Response", Ns);
				if (metodo.ReturnType != typeof(void))
					Serializador(metodo.ReturnType, op + "Result").WriteObject(writer, resultado);
				for (int i = 0; i < parametros.Length; i++)
				{
					if (parametros[i].ParameterType.IsByRef)
						Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(writer, valores[i]);
				}
				writer.WriteEndElement();
				writer.Flush();
				cuerpo.Position = 0;
				reply = Message.CreateMessage(request.Version, action + "Response", XmlDictionaryReader.CreateBinaryReader(cuerpo, XmlDictionaryReaderQuotas.Max));
			}
			catch (Exception ex)
			{
				// Every exception text is returned in the fault. A WCF service host by default
				// hides exception text unless exception details are included in faults.
				reply = Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(null), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
			}
			reply.Headers.RelatesTo = request.Headers.MessageId;
			return reply;
		}
	}
}
