// Stand-in for the application server (a whole application that can't be had here): it speaks
// the net.tcp framing and binary message encoding that the WCF client sends, on 127.0.0.1, and
// hands each call to a KNmRproaService for its connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRproaBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Start: PORT [IDLE_SECONDS]. A connection idle for longer than the idle time is closed, as the
    /// real server drops an inactive session.
    /// </summary>
    public static class Program
    {
        const string Ns = "http://kactus";

        static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the port (0 takes a free one) and returns it.
        /// </summary>
        public static int Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, idleSeconds)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Reads the framing records of one connection: preamble, sized envelopes and end.
        /// </summary>
        static void Serve(TcpClient client, int idleSeconds)
        {
            client.ReceiveTimeout = idleSeconds * 1000;
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            KNmRproaService service = new KNmRproaService();
            using (client)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(client.GetStream());
                    BinaryWriter writer = new BinaryWriter(client.GetStream());
                    while (true)
                    {
                        byte record = reader.ReadByte();
                        if (record == 0x00)
                            reader.ReadBytes(2);
                        else if (record == 0x01 || record == 0x03)
                            reader.ReadByte();
                        else if (record == 0x02)
                            reader.ReadBytes(reader.Read7BitEncodedInt());
                        else if (record == 0x0C)
                            writer.Write((byte)0x0B);
                        else if (record == 0x06)
                        {
                            Message request = encoder.ReadMessage(new ArraySegment<byte>(reader.ReadBytes(reader.Read7BitEncodedInt())), buffers);
                            ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                            writer.Write((byte)0x06);
                            writer.Write7BitEncodedInt(reply.Count);
                            writer.Write(reply.Array, reply.Offset, reply.Count);
                        }
                        else
                        {
                            writer.Write((byte)0x07);
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                    // The idle time passed or the client went away: the session ends.
                }
            }
        }

        /// <summary>
        /// Calls the contract's method whose Action is the request's, and answers with its results
        /// or with a SOAP fault carrying the exception's message.
        /// </summary>
        static Message Dispatch(KNmRproaService service, Message request)
        {
            MethodInfo method = typeof(IKNmRproaWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            Console.WriteLine(method.Name + "(" + string.Join(", ", args.Select(Show)) + ")");
            Message reply;
            try
            {
                if (!service.LoggedIn && method.Name != "ProgramLogin")
                    throw new FaultException("Sesión no iniciada, ingrese primero");
                object result = method.Invoke(service, args);
                MemoryStream buffer = new MemoryStream();
                XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(buffer);
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                    Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                writer.WriteEndElement();
                writer.Flush();
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, XmlDictionaryReader.CreateBinaryReader(buffer.ToArray(), XmlDictionaryReaderQuotas.Max));
            }
            catch (Exception ex)
            {
                Exception fault = ex is TargetInvocationException ? ex.InnerException : ex;
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), fault.Message, request.Headers.Action);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new Type[] { typeof(object[]) });
        }

        static string Show(object value)
        {
            return value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : Convert.ToString(value);
        }
    }
}
