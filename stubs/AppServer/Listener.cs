// Stand-in for the application server: a plain net.tcp listener that speaks the .NET Message
// Framing records that NetTcpBinding(SecurityMode.None) sends, reads and writes each envelope with
// the WCF client package's binary session encoder, and hands each operation to a Session.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KBpLiqinBD.ServiceReference;
namespace AppServer
{
    /// <summary>
    /// Accepts connections on 127.0.0.1. Each connection is one session, served on a thread of
    /// its own, and closed when it gets no message for the idle time.
    /// </summary>
    public static class Listener
    {
        private const string Ns = "http://kactus";
        private const string FaultAction = "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault";
        private static int sessions;

        /// <summary>
        /// Arguments: PORT [IDLE_SECONDS]. Prints the address, then one line for each operation.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("net.tcp://127.0.0.1:" + port + "/KBpLiqinWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on the port (0: any free port) and returns the port it listens on.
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
                    int number = Interlocked.Increment(ref sessions);
                    new Thread(() => Serve(client, number, idleSeconds)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Reads the framing records of one connection until End, a closed connection or the idle
        /// time, answering the preamble and every sized envelope.
        /// </summary>
        private static void Serve(TcpClient client, int number, int idleSeconds)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            Session session = new Session(number);
            using (client)
            {
                client.ReceiveTimeout = idleSeconds * 1000;
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00:
                                Read(stream, 2);
                                break;
                            case 0x01:
                            case 0x03:
                                Read(stream, 1);
                                break;
                            case 0x02:
                                Read(stream, ReadSize(stream));
                                break;
                            case 0x0C:
                                stream.WriteByte(0x0B);
                                break;
                            case 0x06:
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(request, session), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            case 0x07:
                                stream.WriteByte(0x07);
                                return;
                            default:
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
        /// Calls the operation that the request's Action names on the session, and builds the
        /// reply, or a fault with the exception's text.
        /// </summary>
        private static Message Dispatch(Message request, Session session)
        {
            string action = request.Headers.Action;
            string op = action.Substring(action.LastIndexOf('/') + 1);
            Console.WriteLine(op + " " + session.Number);
            Message reply;
            try
            {
                MethodInfo method = typeof(IKBpLiqinWCF).GetMethod(op);
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                XmlDictionaryReader body = request.GetReaderAtBodyContents();
                body.ReadStartElement(op, Ns);
                foreach (ParameterInfo p in parameters)
                {
                    if (!p.IsOut)
                    {
                        values[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
                    }
                }
                if (op != "ProgramLogin" && !session.LoggedIn)
                {
                    throw new FaultException("The session has not logged in: call ProgramLogin first");
                }
                object result = method.Invoke(session, values);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(w =>
                {
                    w.WriteStartElement(op + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                    {
                        Serializer(method.ReturnType, op + "Result").WriteObject(w, result);
                    }
                    foreach (ParameterInfo p in parameters)
                    {
                        if (p.ParameterType.IsByRef)
                        {
                            Serializer(p.ParameterType, p.Name).WriteObject(w, values[p.Position]);
                        }
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                Exception cause = ex is TargetInvocationException ? ex.InnerException : ex;
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), cause.Message, FaultAction);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        /// <summary>
        /// Reads or writes one part of a body under its name, as the contract's ServiceKnownType
        /// allows.
        /// </summary>
        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>
        /// A record size: 7 bits a byte, low bits first, the high bit set on all but the last.
        /// </summary>
        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return size;
                }
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// A reply body written by a callback.
        /// </summary>
        private class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
