// Stand-in for the application server's session object: one per connection, each answer made from
// what the call sent or from the session itself.
using System;
using System.Collections.Generic;
using System.Linq;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    public class AppServerSession : IAppServerWcf
    {
        bool loggedIn;
        readonly List<string> providers = new List<string>();

        // Faults a call outside a logged-in session, and records the provider a Midas call names.
        void LoginNeeded(string providerName = null)
        {
            if (!loggedIn) throw new InvalidOperationException("login needed");
            if (providerName != null && !providers.Contains(providerName)) providers.Add(providerName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN[0] as string;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "user and password are both needed";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoginNeeded();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoginNeeded();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoginNeeded();
            pDataOUT = pArrPrograma.Select(program => (object)$"programs/{pStTipUsua}/{program}.exe {pStParams}").ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoginNeeded();
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "no SQL statement";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoginNeeded();
            Console.WriteLine($"ActualizarSalidas: {pStCodProg}");
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoginNeeded();
            Console.WriteLine($"AsignaEmpresa: {string.Join(", ", pDataIN)}");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoginNeeded(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoginNeeded(ProviderName);
            RecsOut = Params.Length;
            OwnerData = CommandText;
            return Params;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoginNeeded(ProviderName);
            return Data;
        }

        // The contract gives this call no known type for arrays, so the names go as one string.
        public object AS_GetProviderNames()
        {
            LoginNeeded();
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoginNeeded(ProviderName);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoginNeeded(ProviderName);
            return new object[] { Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoginNeeded(ProviderName);
            OwnerData = CommandText;
        }
    }
}
