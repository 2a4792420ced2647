// Stand-in for the application server that serves IKBpMzMarWCF: it keeps its data in memory and
// answers each call from what the call sent, so that KBpMzMarBD's calls run end to end here. It is
// not the real server: no database and no real providers.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using KBpMzMarBD.ServiceReference;

namespace KBpMzMarBD.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBpMzMarWCF : IKBpMzMarWCF
    {
        /// <summary>
        /// Each provider's packet, as the last AS_ApplyUpdates wrote it; every session sees it.
        /// </summary>
        private static readonly Dictionary<string, object> g_paquetes = new Dictionary<string, object>();
        private string g_usuario;
        private string g_empresa;

        /// <summary>
        /// Opens the service at net.tcp://{pStServidor}/KBpMzMarWCF, pStServidor being host:port,
        /// with the binding settings of KactusDiscovery.ServiceWrapper.
        /// </summary>
        public static ServiceHost Abrir(string pStServidor)
        {
            NetTcpBinding g_binding = new NetTcpBinding(SecurityMode.None);
            g_binding.MaxReceivedMessageSize = int.MaxValue;
            g_binding.MaxBufferSize = int.MaxValue;
            g_binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ServiceHost g_host = new ServiceHost(typeof(KBpMzMarWCF));
            g_host.AddServiceEndpoint(typeof(IKBpMzMarWCF), g_binding, "net.tcp://" + pStServidor + "/KBpMzMarWCF");
            g_host.Open();
            return g_host;
        }

        public static void Main(string[] args)
        {
            string g_servidor = args.Length > 0 ? args[0] : "127.0.0.1:8765";
            Abrir(g_servidor);
            Console.WriteLine("KBpMzMarWCF escucha en net.tcp://" + g_servidor + "/KBpMzMarWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static string Texto(object valor)
        {
            if (valor is byte[]) { return "byte[" + ((byte[])valor).Length + "]"; }
            if (valor is object[]) { return "[" + string.Join("|", (object[])valor) + "]"; }
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Prints the call; every call but ProgramLogin and BuscarFechaServidor needs a signed-in
        /// session.
        /// </summary>
        private void Registrar(string operacion, bool validar, params object[] argumentos)
        {
            Console.WriteLine(operacion + " usuario=" + Texto(g_usuario) + " empresa=" + Texto(g_empresa) + " " + string.Join(", ", Array.ConvertAll(argumentos, Texto)));
            if (validar && g_usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", false, pDataIN);
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            lock (g_paquetes) { g_paquetes[ProviderName] = Delta; }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            object Resultado;
            lock (g_paquetes) { g_paquetes.TryGetValue(ProviderName, out Resultado); }
            RecsOut = Resultado == null ? 0 : 1;
            OwnerData = Texto(CommandText) + "|" + string.Join("|", Params);
            return Resultado;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", true, ProviderName, Data);
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", true);
            lock (g_paquetes) { return string.Join("|", g_paquetes.Keys); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", true, ProviderName, OwnerData);
            return ProviderName + "|" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("AS_Execute sin comando en " + ProviderName);
            }
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", true, pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", false);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = new object[] { string.Join("|", pArrPrograma), pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", true, pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", true, pDataIN);
            g_empresa = Texto(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", true, pDataIN);
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "EjecutarSQL sin sentencia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
