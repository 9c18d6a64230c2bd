using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KSoPlaemBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server of stubs/AppServer under mono on a free port, with
    /// its database in a temporary folder, and stops it at the end.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public string Puerto;
        public string Carpeta = Directory.CreateTempSubdirectory().FullName;
        private Process proceso;
        private List<string> lineas = new List<string>();

        public ServidorFixture()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            ProcessStartInfo inicio = new ProcessStartInfo("mono") { RedirectStandardOutput = true, WorkingDirectory = Carpeta };
            inicio.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe"));
            inicio.ArgumentList.Add(Puerto);
            inicio.ArgumentList.Add(Path.Combine(Carpeta, "datos.db"));
            lock (lineas) lineas.Clear();
            proceso = Process.Start(inicio);
            proceso.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lineas) lineas.Add(e.Data); };
            proceso.BeginOutputReadLine();
            Esperar("Escuchando");
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>
        /// Waits until the server has written a line that holds texto.
        /// </summary>
        public void Esperar(string texto)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (lineas)
                {
                    if (lineas.Exists(linea => linea.Contains(texto))) return;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException(texto);
        }

        /// <summary>
        /// A KSoPlaem joined as a COM client joins it: Set_Appserver, then ProgramLogin.
        /// </summary>
        public KSoPlaem Conectar()
        {
            KSoPlaem cliente = new KSoPlaem();
            cliente.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error);
            return cliente;
        }

        public void Dispose()
        {
            Detener();
            Directory.Delete(Carpeta, true);
        }
    }
}
