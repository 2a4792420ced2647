// Does the COM client's part: signs in, writes a packet to a provider and reads it back.
// Arguments: server (host:port), user, password.
using System;
using System.Text;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KBpMzMarBD.KBpMzMar g_com = new KBpMzMarBD.KBpMzMar();
            g_com.Set_Appserver(args[0], "KBpMzMarWCF");

            object g_data_out;
            string g_Txterror;
            int Resultado = g_com.ProgramLogin(new object[] { args[1], args[2] }, out g_data_out, out g_Txterror);
            Console.WriteLine("ProgramLogin: " + Resultado + " " + g_Txterror);
            // Only result 1 is handled as a failed sign-in; the server's text has already been
            // printed from g_Txterror.
            if (Resultado == 1)
            {
                g_com.Dispose();
                return 1;
            }

            // The provider calls below go through the same object, seen through its
            // Midas.IAppServer side.
            Midas.IAppServer g_midas = g_com;
            object g_OwnerData = "";
            int g_errores;
            g_midas.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("1;Ana;Bogota"), 0, out g_errores, ref g_OwnerData);
            Console.WriteLine("AS_GetProviderNames: " + g_midas.AS_GetProviderNames());

            object g_params = DBNull.Value;
            int g_recs;
            object g_paquete = g_midas.AS_GetRecords("Clientes", -1, out g_recs, 0, null, ref g_params, ref g_OwnerData);
            // The packet is expected back as a byte array and is decoded with UTF-8, the same
            // encoding used to write it.
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])g_paquete));

            g_com.Dispose();
            return 0;
        }
    }
}
