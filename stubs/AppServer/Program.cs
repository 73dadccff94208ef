// Stand-in for the application server, which can't be had here: it answers IAppServerWcf over
// .NET Message Framing with text SOAP 1.2, one session per TCP connection on the loopback address.
// Start it with: dotnet run --project stubs/AppServer -- PORT
using System;
using System.Threading;
using AppServerStub;

var server = new StandInServer(int.Parse(args[0]));
Console.WriteLine($"Stand-in application server listening on 127.0.0.1:{server.Port}");
Thread.Sleep(Timeout.Infinite);
