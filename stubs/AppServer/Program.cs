// Stand-in for the application server that KNmPlsoxBD talks to, which this machine lacks and no registry
// serves. It hosts the library's contract ServiceReference.IAppServerWcf with no database: each reply
// comes from the call's own input or from what earlier calls stored in memory.
// Usage: mono AppServer.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmPlsoxBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerWcf
    {
        public static string User;
        public static string Password;

        // Records kept per provider name for all sessions.
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();

        string user = "";
        string company = "";

        static List<string> Records(string ProviderName)
        {
            List<string> records;
            if (!providers.TryGetValue(ProviderName, out records))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return records;
        }

        static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[] records = Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName)) providers[ProviderName] = new List<string>();
                providers[ProviderName].AddRange(records);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                List<string> records = Records(ProviderName);
                List<string> taken = Count == -1 ? records.ToList() : records.Take(Count).ToList();
                RecsOut = taken.Count;
                return Packet(taken);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (providers)
                return Packet(Records(ProviderName).Where(r => r.Contains(Convert.ToString(Data[0]))).ToList());
        }

        public object AS_GetProviderNames()
        {
            lock (providers)
                return string.Join(",", providers.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers)
                return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (providers)
                return Records(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers)
                OwnerData = Records(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length >= 2 && Convert.ToString(pDataIN[0]) == User && Convert.ToString(pDataIN[1]) == Password)
            {
                user = User;
                pDataOUT = new object[] { user, company };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = Convert.ToString(pDataIN[0]);
            if (statement == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { statement, pDataIN.Length - 1 };
            pStError = "";
            return 0;
        }

        static void Main(string[] args)
        {
            // Mono's ServiceHost blocks a pool thread for each open session and one for the accept.
            ThreadPool.SetMinThreads(64, 64);
            User = args[1];
            Password = args[2];
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IAppServerWcf), binding, "net.tcp://localhost:" + args[0] + "/");
            host.Open();
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
