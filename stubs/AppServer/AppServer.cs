// Stand-in for the application server, which can't be had here: a console program that hosts the
// contract of src/ServiceReference at net.tcp://localhost:PORT/KBpGappr, one service instance per
// session, with its providers kept in memory. It is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KBpGapprBD.ServiceReference;

namespace AppServerStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKBpGapprWCF
    {
        static readonly Dictionary<string, string> users = new Dictionary<string, string>();
        static readonly Dictionary<string, List<object[]>> providers = new Dictionary<string, List<object[]>>();
        static readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();

        string user;
        string program;
        object[] company;

        /// <summary>Opens the service for the given "user:password" pairs.</summary>
        public static ServiceHost Open(int port, IEnumerable<string> userPasswords)
        {
            lock (users)
            {
                foreach (string pair in userPasswords)
                {
                    string[] parts = pair.Split(new[] { ':' }, 2);
                    users[parts[0]] = parts.Length > 1 ? parts[1] : "";
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServer));
            // Mono listens on every address for "localhost", so the listener is given the loopback address.
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKBpGapprWCF), new NetTcpBinding(SecurityMode.None), new Uri("net.tcp://localhost:" + port + "/KBpGappr"), new Uri("net.tcp://127.0.0.1:" + port + "/KBpGappr"));
            KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono AppServer.exe PORT USER:PASSWORD [USER:PASSWORD...]");
                Environment.Exit(2);
            }
            Open(int.Parse(args[0]), args.Skip(1));
            Console.WriteLine("listening on net.tcp://localhost:" + args[0] + "/KBpGappr (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }

        static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null) return "{" + string.Join(", ", items.Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        static void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
        }

        void CheckLogin()
        {
            if (user == null) throw new FaultException("La sesion no ha ingresado al servidor");
        }

        static List<object[]> Rows(string providerName)
        {
            List<object[]> rows;
            if (!providers.TryGetValue(providerName, out rows)) providers[providerName] = rows = new List<object[]>();
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            CheckLogin();
            lock (providers) Rows(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            CheckLogin();
            lock (providers)
            {
                List<object[]> rows = Rows(ProviderName);
                object[] result = (Count < 0 ? rows : rows.Take(Count)).Cast<object>().ToArray();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            CheckLogin();
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            CheckLogin();
            // The contract declares no array type for this reply, so the names travel as one string.
            lock (providers) return string.Join(",", providers.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            CheckLogin();
            object kept;
            lock (providers) providerParams.TryGetValue(ProviderName, out kept);
            return kept;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            CheckLogin();
            object key = ((object[])Row)[0];
            lock (providers) return Rows(ProviderName).FirstOrDefault(r => r.Length > 0 && Equals(r[0], key));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            CheckLogin();
            lock (providers) providerParams[ProviderName] = new object[] { CommandText, Params };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password;
            bool valid;
            lock (users) valid = name != null && users.TryGetValue(name, out password) && pDataIN.Length > 1 && Equals(pDataIN[1], password);
            if (!valid)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no valido: " + name;
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, Guid.NewGuid().ToString() };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            CheckLogin();
            program = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)("programas/" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            CheckLogin();
            company = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            CheckLogin();
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrWhiteSpace(sql))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { sql };
            pStError = "";
            return 0;
        }

        public int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Log("DiviPol", pDataIn);
            CheckLogin();
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }
}
