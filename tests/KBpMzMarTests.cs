using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace KBpMzMarBD.Tests
{
    public class KBpMzMarTests : IDisposable
    {
        private readonly string g_valueA;
        private readonly ServiceHost g_host;
        private readonly KBpMzMar g_com = new KBpMzMar();

        public KBpMzMarTests()
        {
            TcpListener g_libre = new TcpListener(IPAddress.Loopback, 0);
            g_libre.Start();
            g_valueA = "127.0.0.1:" + ((IPEndPoint)g_libre.LocalEndpoint).Port;
            g_libre.Stop();
            g_host = KBpMzMarBD.Stubs.KBpMzMarWCF.Abrir(g_valueA);
            g_com.Set_Appserver(g_valueA, "KBpMzMarWCF");
        }

        public void Dispose()
        {
            g_host.Abort();
        }

        private int Ingresar(string clave, out string g_Txterror)
        {
            object g_data_out;
            return g_com.ProgramLogin(new object[] { "ana", clave }, out g_data_out, out g_Txterror);
        }

        [Fact]
        public void SinSetAppserverLaLlamadaEsCOMException()
        {
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => new KBpMzMar().AS_GetProviderNames());
        }

        [Fact]
        public void ProgramLoginDevuelveResultadoYTextoDelServidor()
        {
            string g_Txterror;
            Assert.Equal(1, Ingresar("", out g_Txterror));
            Assert.Equal("Usuario o clave vacios", g_Txterror);
            Assert.Equal(0, Ingresar("clave", out g_Txterror));
            Assert.Equal("", g_Txterror);
        }
    }
}
