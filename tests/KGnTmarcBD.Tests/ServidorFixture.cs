/*
 * Starts the KGnTmarcServer executable under mono on a loopback port chosen once. It blocks until
 * the server prints its first line, and collects everything the server writes to standard output
 * in Lineas. Reiniciar kills the process and starts a new one on the same port, which drops every
 * session. Senal sends a Unix signal to the running process. The port and Lineas outlive restarts.
 */
namespace KGnTmarcBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Runs the stand-in application server under Mono on a free loopback port, and can restart it
    /// on the same port so that open sessions drop.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Chosen once per fixture, so a restart listens where existing clients already point.
        /// </summary>
        public readonly string Puerto = PuertoLibre();
        /// <summary>
        /// Never cleared, so lines from before a restart stay visible to later assertions.
        /// </summary>
        public readonly List<string> Lineas = new List<string>();
        private Process proceso;

        public ServidorFixture()
        {
            this.Iniciar();
        }

        public static string PuertoLibre()
        {
            // Port 0 lets the operating system pick an unused port, which is read back once the
            // listener is stopped.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto.ToString();
        }

        public void Reiniciar()
        {
            this.Dispose();
            this.Iniciar();
        }

        /// <summary>
        /// Sends the server a signal, such as STOP to hold its answers and CONT to let them go.
        /// </summary>
        public void Senal(string senal)
        {
            // The signal name is passed to kill through sh. For example, "STOP" runs kill -STOP
            // with the process id, which freezes the process until "CONT".
            Process.Start("sh", new string[] { "-c", "kill -" + senal + " " + this.proceso.Id }).WaitForExit();
        }

        public void Dispose()
        {
            this.proceso.Kill();
            this.proceso.WaitForExit();
        }

        private void Iniciar()
        {
            string raiz = AppContext.BaseDirectory;
            // Walks up from the test binaries' folder, one directory at a time, until the folder
            // holding KGnTmarcBD.slnx is found.
            while (!File.Exists(Path.Combine(raiz, "KGnTmarcBD.slnx")))
            {
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar));
            }
            string exe = Path.Combine(raiz, "stubs", "KGnTmarcServer", "bin", "Debug", "net48", "KGnTmarcServer.exe");
            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            this.proceso = new Process();
            this.proceso.StartInfo = new ProcessStartInfo("mono", exe + " " + this.Puerto) { RedirectStandardOutput = true, UseShellExecute = false };
            this.proceso.OutputDataReceived += (sender, e) =>
            {
                lock (this.Lineas)
                {
                    this.Lineas.Add(e.Data);
                }
                // The server prints only once its host has opened, so the first output line
                // signals that it is accepting connections.
                escuchando.Set();
            };
            this.proceso.Start();
            this.proceso.BeginOutputReadLine();
            // Startup fails the fixture if no line arrives within thirty seconds.
            Assert.True(escuchando.Wait(TimeSpan.FromSeconds(30)), "el servidor no empezo a escuchar");
        }
    }

    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture>
    {
    }
}
