// Stand-in for the application server that KGnMensa calls over WCF. The real one is a whole server
// over its own database; this one keeps text records per provider in memory, shared by all
// sessions, and answers each call from its arguments and its session.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KGnMensaBD.ServiceReference;

namespace KGnMensaServer
{
    // Without IncludeExceptionDetailInFaults, Mono's host replaces a FaultException's message with
    // a generic one.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKGnMensa : IKGnMensaWCF
    {
        private static readonly Dictionary<string, List<string>> almacen = new Dictionary<string, List<string>>();
        private string usuario;
        private string empresa = "";

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKGnMensa));
            host.AddServiceEndpoint(typeof(IKGnMensaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKGnMensaWCF");
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            return Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        private void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private List<string> Registros(string ProviderName)
        {
            ValidarSesion();
            lock (almacen)
            {
                List<string> registros;
                return almacen.TryGetValue(ProviderName, out registros) ? registros.ToList() : new List<string>();
            }
        }

        private void Agregar(string ProviderName, IEnumerable<string> textos)
        {
            ValidarSesion();
            lock (almacen)
            {
                if (!almacen.ContainsKey(ProviderName))
                {
                    almacen[ProviderName] = new List<string>();
                }
                almacen[ProviderName].AddRange(textos);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Texto(pDataIN[0]);
            if (user == "" || Texto(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Agregar(ProviderName, Texto(Delta).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string[] filtros = Params.Select(Texto).Concat(new[] { CommandText }).ToArray();
            List<string> encontrados = Registros(ProviderName).Where(r => filtros.All(r.Contains)).ToList();
            if (Count >= 0)
            {
                encontrados = encontrados.Take(Count).ToList();
            }
            RecsOut = encontrados.Count;
            return string.Join("\n", encontrados);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data.Select(Texto));
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (almacen)
            {
                return string.Join("\n", almacen.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Registros(ProviderName).FirstOrDefault(r => r.Contains(Texto(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (almacen)
            {
                List<string> registros;
                Params = almacen.TryGetValue(ProviderName, out registros) ? registros.RemoveAll(r => r.Contains(CommandText)) : 0;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN.Select(Texto).ToArray<object>();
            return pDataOUT.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = pDataIN.Skip(1).Select(Texto).ToArray<object>();
            if (Texto(pDataIN[0]) == "")
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Agregar("SALIDAS", new[] { usuario + " " + pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Texto(pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(c => empresa + "/" + Texto(c) + ".exe").ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Agregar("RMT", pDataIN.Select(Texto));
            return pDataIN.Length;
        }
    }
}
