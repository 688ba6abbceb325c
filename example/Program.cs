// The COM client's part, done with new KNmPlsoxBD.KNmPlsox():
// mono Example.exe HOST PORT USER PASSWORD PROVIDER RECORD...
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmPlsoxBD.KNmPlsox server = new KNmPlsoxBD.KNmPlsox();
            try
            {
                // Set_Appserver must come first: a call before it fails with a COMException naming
                // NullReferenceException.
                server.Set_Appserver(args[0], args[1]);
                object loginOut;
                string error;
                int login = server.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                // A nonzero result means the login was refused, for example 1 for a wrong
                // password, so nothing else is tried.
                if (login != 0) return;

                string provider = args[4];
                // Each RECORD argument becomes one line: "1;Perez" and "2;Gomez" give the UTF-8
                // bytes of "1;Perez\n2;Gomez".
                byte[] delta = Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5)));
                int errorCount;
                object ownerData = null;
                object applied = server.AS_ApplyUpdates(provider, delta, 0, out errorCount, ref ownerData);
                // With no errors the result comes back as DBNull, printed as Null.
                Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "Null" : applied) + ", errores " + errorCount);

                int recsOut;
                object param = DBNull.Value;
                // Count -1 asks for all of the provider's records.
                byte[] packet = (byte[])server.AS_GetRecords(provider, -1, out recsOut, 0, "", ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " registros");
                Console.WriteLine(Encoding.UTF8.GetString(packet));

                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                // Runs even after a COMException; any later call on server would throw.
                server.Dispose();
            }
        }
    }
}
