/*
 * Runs KBpMzMar end to end against the KBpMzMarWCF service hosted in this same process. xUnit
 * makes a new instance for each test, so each test opens its own host on a free loopback port and
 * points the client at it. The test then reaches the provider calls through the same object cast
 * to Midas.IAppServer. Most tests sign in with Ingresar first, since the server refuses calls on a
 * session that has not signed in. Reiniciar simulates a dropped connection, and RespuestaTardia
 * makes replies arrive after a shortened timeout. Packets written by one test stay in the server's
 * static store, so later sessions and other tests can see them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpMzMarBD.Tests
{
    /// <summary>
    /// Each test goes through KBpMzMar as the COM client joins it, against the stand-in server
    /// hosted on a free loopback port.
    /// </summary>
    public class KBpMzMarTests : IDisposable
    {
        /// <summary>
        /// Text that a late reply, and a call that cannot be retried after a drop, are both
        /// expected to carry in their COMException.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly string g_servidor;
        /// <summary>
        /// Not readonly because Reiniciar replaces it with a new host on the same address.
        /// </summary>
        private ServiceHost g_host;
        private readonly KBpMzMar g_com = new KBpMzMar();
        private readonly Midas.IAppServer g_midas;

        public KBpMzMarTests()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once so the server
            // can bind that port, and Reiniciar reopens the host on the same address.
            TcpListener g_libre = new TcpListener(IPAddress.Loopback, 0);
            g_libre.Start();
            g_servidor = "127.0.0.1:" + ((IPEndPoint)g_libre.LocalEndpoint).Port;
            g_libre.Stop();
            g_host = KBpMzMarBD.Stubs.KBpMzMarWCF.Abrir(g_servidor);
            g_com.Set_Appserver(g_servidor, "KBpMzMarWCF");
            g_midas = g_com;
        }

        public void Dispose()
        {
            // Abort shuts the host down at once, without waiting for open sessions to close.
            g_host.Abort();
        }

        private int Ingresar(string clave, out string g_Txterror)
        {
            object g_data_out;
            // The user is always "ana". An empty clave makes the server answer 1 with "Usuario o
            // clave vacios".
            return g_com.ProgramLogin(new object[] { "ana", clave }, out g_data_out, out g_Txterror);
        }

        private void Ingresar()
        {
            string g_Txterror;
            Assert.Equal(0, Ingresar("clave", out g_Txterror));
        }

        /// <summary>
        /// Drops the connection: the server closes and opens again on the same address.
        /// </summary>
        private void Reiniciar()
        {
            // Aborting ends every session on the old host. The new host makes fresh per-session
            // instances with no user signed in, while the static packet store keeps what was
            // written.
            g_host.Abort();
            g_host = KBpMzMarBD.Stubs.KBpMzMarWCF.Abrir(g_servidor);
        }

        /// <summary>
        /// Holds back each line that the stand-in prints, so the server answers after the client
        /// has stopped waiting, and only then applies the call.
        /// </summary>
        private class Lenta : StringWriter
        {
            public override void WriteLine(string value)
            {
                // 1.5 seconds per printed line is longer than the 1-second OperationTimeout that
                // RespuestaTardia sets.
                System.Threading.Thread.Sleep(1500);
                base.WriteLine(value);
            }
        }

        /// <summary>
        /// The call's reply comes after the channel's 1-second timeout: the client must be told to
        /// sign in again, not send the call a second time.
        /// </summary>
        private void RespuestaTardia(Action llamada)
        {
            ((IContextChannel)typeof(KBpMzMar).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_com)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The server runs in this process, so swapping Console.Out also slows its Registrar,
            // which prints before it checks or applies the call. Each reply then comes about 1.5 s
            // later, past the timeout set above on KBpMzMar's private com channel.
            TextWriter g_consola = Console.Out;
            Console.SetOut(new Lenta());
            try
            {
                COMException Ex = Assert.Throws<COMException>(llamada);
                Assert.Contains(Inactividad, Ex.Message);
            }
            finally
            {
                Console.SetOut(g_consola);
            }
        }

        private object Escribir(string ProviderName, byte[] Delta, out int g_errores)
        {
            object g_OwnerData = "";
            return g_midas.AS_ApplyUpdates(ProviderName, Delta, 0, out g_errores, ref g_OwnerData);
        }

        private object Leer(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int g_recs;
            return g_midas.AS_GetRecords(ProviderName, -1, out g_recs, 0, CommandText, ref Params, ref OwnerData);
        }

        [Fact]
        public void SinSetAppserverLaLlamadaEsCOMException()
        {
            // A client that never got Set_Appserver is expected to fail with a COMException, not
            // with another exception type.
            Assert.Throws<COMException>(() => new KBpMzMar().AS_GetProviderNames());
        }

        [Fact]
        public void ProgramLoginDevuelveResultadoYTextoDelServidor()
        {
            string g_Txterror;
            // An empty clave fails the server's check, so the result is 1 and the server's text
            // comes back unchanged in g_Txterror.
            Assert.Equal(1, Ingresar("", out g_Txterror));
            Assert.Equal("Usuario o clave vacios", g_Txterror);
            Assert.Equal(0, Ingresar("clave", out g_Txterror));
            Assert.Equal("", g_Txterror);
            // After the drop the client still holds the channel to the aborted host. ProgramLogin
            // is expected to report that as result 1 with some error text, not to throw and not to
            // succeed.
            Reiniciar();
            Assert.Equal(1, Ingresar("clave", out g_Txterror));
            Assert.NotEqual("", g_Txterror);
        }

        [Fact]
        public void AS_GetRecordsDevuelveElPaqueteYNormalizaParams()
        {
            Ingresar();
            int g_errores;
            // Larger than the 16 KB array that the default reader quotas allow.
            byte[] g_paquete = new byte[20000];
            // A nonzero last byte lets the comparison below detect a packet that lost its tail.
            g_paquete[19999] = 9;
            Escribir("Lectura", g_paquete, out g_errores);
            object g_params = 5;
            object g_OwnerData = "";
            // The server writes OwnerData as the text of CommandText, a bar, then Params joined by
            // bars. So "|5" means CommandText reached it with empty text (a null would print
            // "null") and the scalar 5 arrived as a one-element array. Params is then expected
            // back as an empty string.
            Assert.Equal(g_paquete, Leer("Lectura", null, ref g_params, ref g_OwnerData));
            Assert.Equal("|5", g_OwnerData);
            Assert.Equal("", g_params);
            g_params = DBNull.Value;
            // DBNull.Value for Params is expected to leave nothing after the bar, so OwnerData
            // ends as "SELECT|".
            Leer("Lectura", "SELECT", ref g_params, ref g_OwnerData);
            Assert.Equal("SELECT|", g_OwnerData);
        }

        [Fact]
        public void AS_ApplyUpdatesDevuelveDBNull()
        {
            Ingresar();
            int g_errores;
            // The server's AS_ApplyUpdates returns null, so DBNull.Value is what KBpMzMar is
            // expected to give in its place.
            Assert.Equal(DBNull.Value, Escribir("Escritura", new byte[] { 7 }, out g_errores));
            Assert.Equal(0, g_errores);
            // The late write is still stored by the server after the client gives up, which is why
            // the client must not resend it.
            RespuestaTardia(() => Escribir("Escritura", new byte[] { 8 }, out g_errores));
        }

        [Fact]
        public void LlamadasDeProveedor()
        {
            Ingresar();
            int g_errores;
            Escribir("Proveedor", new byte[] { 1 }, out g_errores);
            // Contains instead of an exact match, because the static store also holds providers
            // written by other tests.
            Assert.Contains("Proveedor", ((string)g_midas.AS_GetProviderNames()).Split('|'));
            object g_OwnerData = "datos";
            Assert.Equal("Proveedor|datos", g_midas.AS_GetParams("Proveedor", ref g_OwnerData));
            // The server joins Data with bars, so DBNull.Value is expected to arrive as a value
            // that joins to an empty string.
            Assert.Equal("", g_midas.AS_DataRequest("Proveedor", DBNull.Value));
            Assert.Equal("a|b", g_midas.AS_DataRequest("Proveedor", new object[] { "a", "b" }));
            // The server echoes Row and puts RequestType into OwnerData, so 3 comes back through
            // the ref.
            Assert.Equal("fila", g_midas.AS_RowRequest("Proveedor", "fila", 3, ref g_OwnerData));
            Assert.Equal(3, g_OwnerData);
        }

        [Fact]
        public void AS_EjecutaElComandoYReportaLaFalla()
        {
            Ingresar();
            object g_params = "";
            object g_OwnerData = "";
            g_midas.AS_Execute("Proveedor", "UPDATE", ref g_params, ref g_OwnerData);
            Assert.Equal("UPDATE", g_OwnerData);
            // An empty command makes the server throw a FaultException. The client is expected to
            // turn it into a COMException that keeps the server's text.
            COMException Ex = Assert.Throws<COMException>(() => g_midas.AS_Execute("Proveedor", "", ref g_params, ref g_OwnerData));
            Assert.Contains("AS_Execute sin comando en Proveedor", Ex.Message);
        }

        [Fact]
        public void ServiciosDelServidor()
        {
            Ingresar();
            object g_data;
            // The server echoes pDataIN and returns its length. So 1 and { "" } expect
            // DBNull.Value to travel as a one-element array holding an empty string.
            Assert.Equal(1, g_com.Generic(DBNull.Value, out g_data));
            Assert.Equal(new object[] { "" }, g_data);
            Assert.InRange(g_com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            g_com.BuscarPathProgramaArreglo(new object[] { "a", "b" }, "p", "t", "c", out g_data);
            Assert.Equal(new object[] { "a|b", "p", "t", "c" }, g_data);
            Assert.Equal(2, g_com.GenerarRMT(new object[] { "x", "y" }));
            TextWriter g_consola = Console.Out;
            StringWriter g_salida = new StringWriter();
            Console.SetOut(g_salida);
            try
            {
                // AsignaEmpresa stores the text of the first element on this session, next to the
                // "ana" set by ProgramLogin. The printed line of the next call shows both values.
                g_com.AsignaEmpresa(new object[] { "E1" });
                g_com.ActualizarSalidas("PRG");
            }
            finally
            {
                Console.SetOut(g_consola);
            }
            // Passing only proves that the same per-session server instance answered all three
            // calls.
            Assert.Contains("ActualizarSalidas usuario=ana empresa=E1 PRG", g_salida.ToString());
        }

        [Fact]
        public void EjecutarSQLDevuelveResultadoYTextoDelServidor()
        {
            Ingresar();
            object g_data;
            string g_error;
            Assert.Equal(0, g_com.EjecutarSQL(new object[] { "SELECT 1" }, out g_data, out g_error));
            Assert.Equal(new object[] { "SELECT 1" }, g_data);
            // A missing statement is reported through the result and the error text, not as an
            // exception.
            Assert.Equal(1, g_com.EjecutarSQL(new object[] { "" }, out g_data, out g_error));
            Assert.Equal("EjecutarSQL sin sentencia", g_error);
            RespuestaTardia(() => g_com.EjecutarSQL(new object[] { "UPDATE" }, out g_data, out g_error));
        }

        [Fact]
        public void DisposeLiberaLaConexion()
        {
            Ingresar();
            g_com.Dispose();
            // After Dispose the connection is released, and a later call is expected to fail with
            // a COMException.
            Assert.Throws<COMException>(() => g_midas.AS_GetProviderNames());
        }

        [Fact]
        public void ConexionCaidaReintentaOReportaInactividad()
        {
            Ingresar();
            Reiniciar();
            object g_params = "";
            object g_OwnerData = "";
            // The restarted server has no signed-in user, so this answer expects KBpMzMar to
            // reconnect and sign in again before repeating the read.
            Leer("Caida", "SELECT", ref g_params, ref g_OwnerData);
            Assert.Equal("SELECT|", g_OwnerData);
            Reiniciar();
            object g_data;
            // Across the same kind of drop, Generic is expected to report inactivity instead of
            // being repeated.
            COMException Ex = Assert.Throws<COMException>(() => g_com.Generic(new object[] { "x" }, out g_data));
            Assert.Contains(Inactividad, Ex.Message);
        }

        [Fact]
        public void ReconexionConIngresoRechazadoEsCOMException()
        {
            string g_Txterror;
            Ingresar("", out g_Txterror);
            Reiniciar();
            object g_params = "";
            object g_OwnerData = "";
            // "Usuario o clave vacios" comes only from ProgramLogin on this server. So the
            // reconnect is expected to sign in with the rejected credentials and surface that
            // exact text.
            COMException Ex = Assert.Throws<COMException>(() => Leer("Caida", "SELECT", ref g_params, ref g_OwnerData));
            Assert.Equal("Usuario o clave vacios", Ex.Message);
        }

        [Fact]
        public void SesionSinIngresoEsCOMExceptionConElTextoDelServidor()
        {
            // The server's Registrar throws a FaultException before doing anything. The client is
            // expected to pass its text on in a COMException.
            COMException Ex = Assert.Throws<COMException>(() => g_midas.AS_GetProviderNames());
            Assert.Contains("La sesion no ha ingresado", Ex.Message);
        }
    }
}
