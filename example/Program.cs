// Plays the COM client, as there is no COM here: creates the bridge, uses it through its COM
// interfaces and prints what every call answers.
// Run it with: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AppServerBridge;

// Connects a bridge to the host and port given on the command line, logs in, then calls each
// bridge job once through the two COM interfaces the one bridge object implements, printing each
// answer with its out and ref values on one line. The calls run in order on one bridge, so
// ProgramLogin comes before the calls a server may refuse without a login. The ref variables owner
// and parameters carry whatever one call writes back into the next. A COMException is printed in
// place of an answer and the run goes on.
string host = args[0], port = args[1], user = args[2], password = args[3];
var bridge = new ComServerBridge();
IComServerBridge client = bridge;
Midas.IAppServer midas = bridge;
object owner = null, parameters = user;

client.Set_Appserver(host, port);
Call("ProgramLogin", () => new object[] { client.ProgramLogin(new object[] { user, password }, out var dataOut, out var error), dataOut, error });
Call("Generic", () => new object[] { client.Generic(new object[] { user, host }, out var dataOut), dataOut });
Call("BuscarFechaServidor", () => client.BuscarFechaServidor());
// Void jobs answer "done" so Call has a value to print.
Call("ActualizarSalidas", () => { client.ActualizarSalidas(user); return "done"; });
Call("BuscarPathProgramaArreglo", () => { client.BuscarPathProgramaArreglo(new object[] { user, host }, port, "U", user, out var dataOut); return dataOut; });
Call("GenerarRMT", () => client.GenerarRMT(new object[] { user, port }));
Call("AsignaEmpresa", () => { client.AsignaEmpresa(new object[] { user }); return "done"; });
Call("EjecutarSQL", () => new object[] { client.EjecutarSQL(new object[] { "SELECT name FROM users WHERE login = :login", user }, out var dataOut, out var error), dataOut, error });
Call("AS_GetRecords", () => new object[] { midas.AS_GetRecords("users", -1, out var recsOut, 0, null, ref parameters, ref owner), recsOut });
Call("AS_ApplyUpdates", () => new object[] { midas.AS_ApplyUpdates("users", new object[] { user }, 0, out var errorCount, ref owner), errorCount });
Call("AS_DataRequest", () => midas.AS_DataRequest("users", new object[] { user, port }));
Call("AS_GetProviderNames", () => midas.AS_GetProviderNames());
Call("AS_GetParams", () => midas.AS_GetParams("users", ref owner));
Call("AS_RowRequest", () => midas.AS_RowRequest("users", user, 1, ref owner));
Call("AS_Execute", () => { midas.AS_Execute("users", "DELETE FROM users WHERE login = :login", ref parameters, ref owner); return owner; });
bridge.Dispose();

// Only COMException is caught here; any other exception ends the run.
static void Call(string name, Func<object> call)
{
    try
    {
        Console.WriteLine($"{name}: {Show(call())}");
    }
    catch (COMException ex)
    {
        Console.WriteLine($"{name}: COMException {ex.Message}");
    }
}

static string Show(object value) => value is object[] items ? "{ " + string.Join(", ", items.Select(Show)) + " }" : $"{value}";
