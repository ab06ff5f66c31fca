// Stand-in do servidor de atualizacao (o dl.pelnolin.example de Cfg.cs), que nao pode ser tido aqui.
// Serve uma pasta em 127.0.0.1: /manifest.json montado na hora com os arquivos dela e cada
// arquivo pelo caminho escapado, aceitando "Range: bytes=N-" (206) para o launcher retomar.
// Uso: ServidorAtualizacao.exe <pasta> <porta> <canal> <versao> <novidades>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace PelnoLin
{
    internal static class ServidorAtualizacao
    {
        private static void Main(string[] args)
        {
            string pasta = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            http.Start();
            Console.WriteLine("Servindo " + pasta + " em http://127.0.0.1:" + args[1] + "/manifest.json");
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                try
                {
                    Responder(ctx, pasta, args);
                    ctx.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ctx.Response.Abort();
                }
            }
        }

        private static void Responder(HttpListenerContext ctx, string pasta, string[] args)
        {
            string caminho = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
            HttpListenerResponse resp = ctx.Response;
            if (caminho == "manifest.json")
            {
                byte[] json = Encoding.UTF8.GetBytes(Manifesto(pasta, args));
                resp.ContentType = "application/json";
                resp.OutputStream.Write(json, 0, json.Length);
                return;
            }
            string arquivo = Path.Combine(pasta, caminho);
            if (!File.Exists(arquivo))
            {
                resp.StatusCode = 404;
                return;
            }
            using (FileStream fs = File.OpenRead(arquivo))
            {
                string range = ctx.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    fs.Position = long.Parse(range.Substring(6, range.Length - 7));
                    resp.StatusCode = 206;
                    resp.AddHeader("Content-Range", "bytes " + fs.Position + "-" + (fs.Length - 1) + "/" + fs.Length);
                }
                resp.ContentLength64 = fs.Length - fs.Position;
                fs.CopyTo(resp.OutputStream);
            }
        }

        private static string Manifesto(string pasta, string[] args)
        {
            var arquivos = new List<object>();
            foreach (string arquivo in Directory.GetFiles(pasta, "*", SearchOption.AllDirectories))
            {
                using (SHA256 sha = SHA256.Create())
                using (FileStream fs = File.OpenRead(arquivo))
                {
                    arquivos.Add(new
                    {
                        caminho = arquivo.Substring(pasta.Length + 1).Replace('\\', '/'),
                        tamanho = fs.Length,
                        sha256 = string.Concat(sha.ComputeHash(fs).Select(b => b.ToString("x2")))
                    });
                }
            }
            var manifesto = new { canal = args[2], versao = args[3], novidades = args[4], arquivos };
            return new JavaScriptSerializer().Serialize(manifesto);
        }
    }
}
