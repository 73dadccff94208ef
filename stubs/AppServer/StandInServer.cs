// Stand-in for the application server: the listener, the .NET Message Framing records that a WCF
// TCP client speaks in a duplex session, and the SOAP dispatch to an AppServerSession.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    public class StandInServer : IDisposable
    {
        static readonly string Ns = typeof(IAppServerWcf).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly MessageVersion Version = MessageVersion.Soap12WSAddressing10;
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>Starts listening on the loopback address; port 0 takes a free one.</summary>
        public StandInServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>How many connections, each one session, the clients still hold open.</summary>
        public int OpenSessions { get { lock (clients) return clients.Count; } }

        /// <summary>Stops as a server goes down: the listener and every open connection close.</summary>
        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients) client.Close();
                clients.Clear();
            }
        }

        async Task Accept()
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    lock (clients) clients.Add(client);
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        void Serve(TcpClient client)
        {
            var session = new AppServerSession();
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    switch (ReadByte(stream))
                    {
                        case 0x00: Read(stream, 2); break;                  // version
                        case 0x01: case 0x03: Read(stream, 1); break;       // mode, known encoding
                        case 0x02: Read(stream, ReadSize(stream)); break;   // via
                        case 0x0C: stream.WriteByte(0x0B); break;           // preamble end: ack
                        // The mode and encoding bytes are dropped and every envelope is read as
                        // text XML, whereas a receiver following the framing standard decodes by
                        // the encoding the record names.
                        case 0x06:                                          // sized envelope
                            var reply = Dispatch(Read(stream, ReadSize(stream)), session);
                            stream.WriteByte(0x06);
                            WriteSize(stream, reply.Length);
                            stream.Write(reply);
                            break;
                        case 0x07: stream.WriteByte(0x07); client.Close(); return;  // end
                        default: client.Close(); return;
                    }
                }
            }
            catch (Exception) { } // the connection closed
            finally { lock (clients) clients.Remove(client); }
        }

        static byte[] Dispatch(byte[] envelope, AppServerSession session)
        {
            var request = Message.CreateMessage(XmlReader.Create(new MemoryStream(envelope)), int.MaxValue, Version);
            var method = typeof(IAppServerWcf).GetMethods().Single(m => Operation(m).Action == request.Headers.Action);
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            var body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            while (body.IsStartElement())
            {
                var parameter = parameters.Single(p => p.Name == body.LocalName);
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body, false);
            }

            Message reply;
            try
            {
                var result = method.Invoke(session, args);
                var written = new MemoryStream();
                using (var writer = XmlDictionaryWriter.CreateTextWriter(written))
                {
                    writer.WriteStartElement(method.Name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    foreach (var parameter in parameters.Where(p => p.ParameterType.IsByRef))
                        Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                    writer.WriteEndElement();
                }
                reply = Message.CreateMessage(Version, Operation(method).ReplyAction, XmlReader.Create(new MemoryStream(written.ToArray())));
            }
            catch (TargetInvocationException ex)
            {
                reply = Message.CreateMessage(Version, new FaultCode("Sender"), ex.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            var output = new MemoryStream();
            using (var writer = XmlDictionaryWriter.CreateTextWriter(output))
                reply.WriteMessage(writer);
            return output.ToArray();
        }

        static OperationContractAttribute Operation(MethodInfo method) => method.GetCustomAttribute<OperationContractAttribute>();

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });

        static int ReadByte(Stream stream)
        {
            var value = stream.ReadByte();
            if (value < 0) throw new EndOfStreamException();
            return value;
        }

        static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        // Sizes are multibyte integers: 7 bits a byte, low first, high bit set while more follow.
        static int ReadSize(Stream stream)
        {
            int size = 0, shift = 0, value;
            do
            {
                value = ReadByte(stream);
                size |= (value & 0x7F) << shift;
                shift += 7;
            } while ((value & 0x80) != 0);
            return size;
        }

        static void WriteSize(Stream stream, int size)
        {
            while (size > 0x7F)
            {
                stream.WriteByte((byte)(size & 0x7F | 0x80));
                size >>= 7;
            }
            stream.WriteByte((byte)size);
        }
    }
}
