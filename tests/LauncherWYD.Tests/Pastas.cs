using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Os testes mudam Cfg.PastaExe e variaveis de ambiente: um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelnoLin
{
    internal static class Pastas
    {
        public static readonly string Saida = AppDomain.CurrentDomain.BaseDirectory;

        public static string Nova()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "pelnolin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        // Pasta do exe instalado (instalacao.txt), com o frame; devolve a pasta do cliente.
        public static string Instalada()
        {
            // Each call uses a fresh temp folder, so no test sees another test's client files.
            Cfg.PastaExe = Nova();
            File.WriteAllText(Path.Combine(Cfg.PastaExe, "instalacao.txt"), "");
            Directory.CreateDirectory(Cfg.PastaFrames);
            File.Copy(Path.Combine(Saida, "Assets", "frames", "principal.png"), Path.Combine(Cfg.PastaFrames, "principal.png"));
            return Cfg.PastaCliente;
        }

        // Sobe o stand-in do servidor de atualizacao servindo a pasta; url aponta o manifesto.
        public static Process Servir(string pasta, out string url)
        {
            // Port 0 makes the system pick a free port. The listener is stopped so the server can
            // bind that port.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            var info = new ProcessStartInfo(Path.Combine(Saida, "ServidorAtualizacao.exe"),
                "\"" + pasta + "\" " + porta + " TESTE 1.2 Novidades") { UseShellExecute = false, RedirectStandardOutput = true };
            // Standard output is redirected so the line read below can be used to wait until the
            // port is open.
            Process servidor = Process.Start(info);
            servidor.StandardOutput.ReadLine(); // "Servindo ..." sai depois de abrir a porta
            url = "http://127.0.0.1:" + porta + "/manifest.json";
            return servidor;
        }
    }
}
