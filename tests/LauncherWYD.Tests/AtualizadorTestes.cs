using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PelnoLin
{
    public class AtualizadorTestes
    {
        [Fact]
        public void PendentesPoupamConfigBinERecusamCaminhoParaFora()
        {
            string cliente = Pastas.Instalada();
            Directory.CreateDirectory(cliente);
            // Config.bin holds the player's settings, so it must not be listed even though its
            // hash differs.
            File.WriteAllText(Path.Combine(cliente, "Config.bin"), "do jogador");
            File.WriteAllText(Path.Combine(cliente, "mudou.txt"), "antigo");
            File.WriteAllText(Path.Combine(cliente, "igual.txt"), "igual");
            var m = new Manifest
            {
                arquivos = new List<ManifestArquivo>
                {
                    new ManifestArquivo { caminho = "Config.bin", sha256 = "00" },
                    new ManifestArquivo { caminho = "mudou.txt", sha256 = "00" },
                    new ManifestArquivo { caminho = "igual.txt", sha256 = Atualizador.Sha256DoArquivo(Path.Combine(cliente, "igual.txt")).ToUpper() }
                }
            };
            Assert.Equal(new[] { "mudou.txt" }, Atualizador.ArquivosPendentes(m).Select(a => a.caminho));

            // A path leading out of the client folder makes the whole call throw, not just skip
            // that entry.
            m.arquivos.Add(new ManifestArquivo { caminho = "../fora.txt", sha256 = "00" });
            Assert.StartsWith("Caminho invalido", Assert.Throws<Exception>(() => Atualizador.ArquivosPendentes(m)).Message);
        }

        [Fact]
        public void RetomaPor206EConfereOHash()
        {
            string servida = Pastas.Nova();
            var servido = new byte[300000];
            new Random(2).NextBytes(servido);
            File.WriteAllBytes(Path.Combine(servida, "a.bin"), servido);
            string cliente = Pastas.Instalada();
            Directory.CreateDirectory(cliente);

            // o que ja estava baixado difere do servido: so a retomada (206) chega nestes bytes
            byte[] esperado = (byte[])servido.Clone();
            for (int i = 0; i < 1000; i++) esperado[i] = 7;
            File.WriteAllBytes(Path.Combine(cliente, "a.bin"), esperado);
            // This is the hash of the final expected file. A full download with no resume yields
            // the served bytes, whose hash differs, and fails.
            string hash = Atualizador.Sha256DoArquivo(Path.Combine(cliente, "a.bin"));
            File.Delete(Path.Combine(cliente, "a.bin"));
            // A 1000-byte partial file, so the download should resume with a request from byte
            // 1000.
            File.WriteAllBytes(Path.Combine(cliente, "a.bin.baixando"), esperado.Take(1000).ToArray());

            string url;
            Process servidor = Pastas.Servir(servida, out url);
            try
            {
                long lidos = 0;
                var arq = new ManifestArquivo { caminho = "a.bin", tamanho = servido.Length, sha256 = hash };
                Atualizador.BaixarArquivo(arq, url, n => lidos += n, () => false);
                // Progress counts the bytes already present: 1000 kept plus 299000 received makes
                // 300000.
                Assert.Equal(servido.Length, lidos);
                Assert.Equal(esperado, File.ReadAllBytes(Path.Combine(cliente, "a.bin")));

                File.Delete(Path.Combine(cliente, "a.bin"));
                // Without the partial file the whole served file arrives, its hash fails, and
                // nothing may be left behind, neither a.bin nor a.bin.baixando.
                Assert.Throws<Exception>(() => Atualizador.BaixarArquivo(arq, url, n => { }, () => false));
                Assert.Empty(Directory.GetFiles(cliente));
            }
            finally
            {
                servidor.Kill();
            }
        }

        [Fact]
        public void RecusaTamanhoAlemDoEspacoLivre()
        {
            Pastas.Instalada();
            // 1L << 55 bytes is 32 PiB, more than any disk has free.
            var ex = Assert.Throws<Exception>(() => Atualizador.VerificarPastaDeDestino(1L << 55, 0));
            Assert.StartsWith("Espaço insuficiente", ex.Message);
        }
    }
}
