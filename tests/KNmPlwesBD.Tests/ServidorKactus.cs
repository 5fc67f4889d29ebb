/*
 * Runs the stub Kactus server as a mono child process for the tests. The constructor picks a free
 * loopback port by binding a TcpListener to port 0 and releasing it. Iniciar walks up from the
 * test output folder until it finds stubs, then starts KactusServer.exe on that port. It blocks
 * until the server prints its first line, which the stub writes after host.Open. Dispose kills the
 * process and waits for it to exit. Iniciar may then run again on the same port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmPlwesBD.Tests
{
    /// <summary>
    /// Inicia el servidor Kactus de stubs/ bajo mono en un puerto libre de esta máquina.
    /// </summary>
    public sealed class ServidorKactus : IDisposable
    {
        private Process proceso;

        public string Puerto { get; private set; }

        public ServidorKactus()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(dir, "stubs", "KactusServer", "bin", "Debug", "net48", "KactusServer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            info.ArgumentList.Add(exe);
            info.ArgumentList.Add(Puerto);
            proceso = Process.Start(info);
            // A null line means the output ended before anything was printed, so the server
            // stopped before listening.
            if (proceso.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("KactusServer no inició: " + exe);
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>
        /// Un KNmPlwes conectado a este servidor, como lo crea el cliente COM.
        /// </summary>
        public KNmPlwes Conectar()
        {
            KNmPlwes server = new KNmPlwes();
            server.Set_Appserver("localhost", Puerto);
            return server;
        }
    }
}
