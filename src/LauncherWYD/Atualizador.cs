/*
 * Keeps a local client folder in step with a remote JSON manifest that lists relative paths, sizes
 * and SHA-256 hashes. BaixarManifest fetches and deserializes the list. ArquivosPendentes hashes
 * each local copy and keeps the entries that are missing or differ. VerificarPastaDeDestino checks
 * write access and free disk space from byte totals. BaixarArquivo fetches one file into a side
 * file ending in .baixando, verifies it and moves it over the target. Every manifest path goes
 * through CaminhoLocal, so an entry that resolves outside Cfg.PastaCliente is rejected with an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace PelnoLin
{
    /// <summary>
    /// Baixa o manifesto, compara hashes e baixa so o que mudou.
    /// Arquivos do jogador (Config.bin) nunca sao substituidos.
    /// </summary>
    public class ManifestArquivo
    {
        public string caminho { get; set; }
        /// <summary>
        /// Expected size in bytes; BaixarArquivo compares a leftover partial file against it to
        /// decide whether to resume.
        /// </summary>
        public long tamanho { get; set; }
        /// <summary>
        /// Hex digest, compared case-insensitively with the lowercase hex this class computes.
        /// </summary>
        public string sha256 { get; set; }
    }

    public class Manifest
    {
        public string canal { get; set; }
        public string versao { get; set; }
        public string novidades { get; set; }
        public List<ManifestArquivo> arquivos { get; set; }
    }

    internal static class Atualizador
    {
        public static Manifest BaixarManifest()
        {
            using (var wc = new WebClient())
            {
                // Network and JSON errors are not caught here and reach the caller.
                string json = wc.DownloadString(Cfg.ManifestUrl);
                var ser = new JavaScriptSerializer();
                return ser.Deserialize<Manifest>(json);
            }
        }

        /// <summary>
        /// Returns null for a missing file, otherwise 64 lowercase hex characters, two per hash
        /// byte.
        /// </summary>
        public static string Sha256DoArquivo(string caminho)
        {
            if (!File.Exists(caminho)) return null;
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(caminho))
            {
                byte[] hash = sha.ComputeHash(fs);
                var sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>Lista os arquivos que precisam ser baixados (faltando ou com hash errado).</summary>
        public static List<ManifestArquivo> ArquivosPendentes(Manifest m)
        {
            var pendentes = new List<ManifestArquivo>();
            foreach (ManifestArquivo arq in m.arquivos)
            {
                string local = CaminhoLocal(arq.caminho);
                // A player file is skipped only when it already exists; a missing one gets a null
                // hash and is queued like any other entry. The name match is exact and
                // case-sensitive.
                if (File.Exists(local) && Array.IndexOf(Cfg.ArquivosDoJogador, arq.caminho) >= 0)
                    continue; // arquivos do jogador: nunca sobrescreve se ja existir
                string hashLocal = Sha256DoArquivo(local);
                if (hashLocal == null || !hashLocal.Equals(arq.sha256, StringComparison.OrdinalIgnoreCase))
                    pendentes.Add(arq);
            }
            return pendentes;
        }

        /// <summary>Confere se ha espaco e se a pasta aceita escrita ANTES de baixar.</summary>
        public static void VerificarPastaDeDestino(long bytesABaixar, long maiorArquivo)
        {
            string pasta = Cfg.PastaCliente;
            try
            {
                Directory.CreateDirectory(pasta);
                // Writing and deleting a probe file finds permission problems before any download
                // starts; any failure, including in CreateDirectory, is rethrown as one message.
                string teste = Path.Combine(pasta, ".escrita_teste");
                File.WriteAllText(teste, "ok");
                File.Delete(teste);
            }
            catch (Exception)
            {
                throw new Exception("Sem permissão para gravar na pasta do jogo:\n" + pasta +
                    "\n\nRode o instalador de novo (ele libera a pasta) ou escolha uma pasta onde você tenha permissão.");
            }

            // -1 marks free space as unknown, for example when DriveInfo cannot read the drive,
            // and then the space check below is skipped.
            long livre = -1;
            string nomeDisco = "";
            try
            {
                var di = new DriveInfo(Path.GetPathRoot(pasta));
                livre = di.AvailableFreeSpace;
                nomeDisco = di.Name;
            }
            catch (Exception) { }

            // Example: 500 MB pending and a 100 MB largest file need 500 + 100 + 200 = 800 MB
            // free; shifting right by 20 bits turns bytes into MB for the message.
            long necessario = bytesABaixar + maiorArquivo + (200L << 20); // + margem de 200 MB
            if (livre >= 0 && livre < necessario)
                throw new Exception("Espaço insuficiente em " + nomeDisco + "\n\n" +
                    "É preciso ter cerca de " + (necessario >> 20) + " MB livres e há " + (livre >> 20) + " MB.\n" +
                    "Libere espaço e clique em Jogar de novo.");
        }

        /// <summary>Baixa um arquivo ja com o nome final. Se caiu no meio, retoma de onde parou. Confere o hash ao terminar.</summary>
        public static void BaixarArquivo(ManifestArquivo arq, string urlBase, Action<long> aoLer, Func<bool> cancelado)
        {
            string destino = CaminhoLocal(arq.caminho);
            // Data goes to a side file and replaces the target only after the hash matches, so an
            // interrupted download leaves the old file in place and the partial data ready to
            // resume.
            string temp = destino + ".baixando";
            Directory.CreateDirectory(Path.GetDirectoryName(destino));

            long jaTem = File.Exists(temp) ? new FileInfo(temp).Length : 0;
            // A leftover that is already full size or larger is not resumed; it is deleted and the
            // download restarts from zero.
            if (jaTem >= arq.tamanho) { jaTem = 0; File.Delete(temp); }

            string url = CombinarUrl(urlBase, arq.caminho);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 30000;
            req.ReadWriteTimeout = 30000;
            if (jaTem > 0) req.AddRange(jaTem);

            SHA256 sha = null;
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (Stream entrada = resp.GetResponseStream())
            {
                // If the server sends the full body instead of 206, jaTem becomes 0, so
                // FileMode.Create truncates the side file and hashing starts fresh.
                if (jaTem > 0 && resp.StatusCode != HttpStatusCode.PartialContent) jaTem = 0; // servidor nao aceitou retomar
                using (FileStream saida = new FileStream(temp, jaTem > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    // The hash is streamed only when the whole file arrives in this response. On a
                    // resume the earlier bytes never pass through here, so the hash is taken from
                    // the finished file below.
                    if (jaTem == 0) sha = SHA256.Create();
                    // Reports the bytes already present once, so progress totals include them.
                    if (jaTem > 0) aoLer(jaTem); // conta o que ja tinha antes da barra

                    byte[] buf = new byte[131072];
                    int n;
                    while ((n = entrada.Read(buf, 0, buf.Length)) > 0)
                    {
                        saida.Write(buf, 0, n);
                        if (sha != null) sha.TransformBlock(buf, 0, n, null, 0);
                        aoLer(n);
                        // Cancellation is checked after each chunk is written, so the partial side
                        // file stays for a later resume.
                        if (cancelado()) throw new OperationCanceledException();
                    }
                }
            }

            string hash;
            if (sha != null)
            {
                sha.TransformFinalBlock(new byte[0], 0, 0);
                var sb = new StringBuilder();
                foreach (byte b in sha.Hash) sb.Append(b.ToString("x2"));
                hash = sb.ToString();
                sha.Dispose();
            }
            else
            {
                hash = Sha256DoArquivo(temp);
            }

            // A mismatch deletes the side file so the next attempt starts clean instead of
            // resuming bad data.
            if (!string.Equals(hash, arq.sha256, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(temp);
                throw new Exception("Hash nao confere depois de baixar: " + arq.caminho);
            }

            // File.Move does not overwrite, so the old file is removed first.
            if (File.Exists(destino)) File.Delete(destino);
            File.Move(temp, destino);
        }

        /// <summary>Caminho completo de um arquivo do manifesto, sempre dentro da pasta do cliente.</summary>
        private static string CaminhoLocal(string caminhoRelativo)
        {
            string pasta = Path.GetFullPath(Cfg.PastaCliente);
            // The trailing separator stops a sibling folder that shares the name prefix, such as
            // PELNOLIN2, from passing the check.
            string prefixo = pasta.EndsWith(Path.DirectorySeparatorChar.ToString()) ? pasta : pasta + Path.DirectorySeparatorChar;
            string local = Path.GetFullPath(Path.Combine(pasta, caminhoRelativo));
            // Example with client folder C:\J\PELNOLIN: "..\x.dll" resolves to C:\J\x.dll and is
            // rejected; an absolute path also fails, since Path.Combine then returns it unchanged.
            if (!local.StartsWith(prefixo, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Caminho invalido no manifesto: " + caminhoRelativo);
            return local;
        }

        /// <summary>
        /// Monta a URL de download de um arquivo: pasta do manifesto + caminho do arquivo.
        /// Cada parte do caminho e escapada (espacos e acentos viram %20/%c3%a9).
        /// </summary>
        private static string CombinarUrl(string urlBase, string caminhoRelativo)
        {
            // mantem o prefixo do manifesto e troca so o nome do arquivo final
            string baseDir = urlBase.Substring(0, urlBase.LastIndexOf('/') + 1);
            // Example: base ".../canal/manifest.json" and path "Mapas\novo mapa.dat" give
            // ".../canal/Mapas/novo%20mapa.dat". Escaping each segment separately keeps the
            // slashes literal. A base with no '/' yields an empty prefix.
            string[] partes = caminhoRelativo.Replace('\\', '/').Split('/');
            for (int i = 0; i < partes.Length; i++) partes[i] = Uri.EscapeDataString(partes[i]);
            return baseDir + string.Join("/", partes);
        }
    }
}
