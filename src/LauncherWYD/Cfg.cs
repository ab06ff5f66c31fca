using System;
using System.IO;

namespace PelnoLin
{
    /// <summary>
    /// Configuracao do launcher. Tudo editavel por aqui, sem mexer nos outros arquivos.
    /// </summary>
    internal static class Cfg
    {
        // Endereco do manifesto de atualizacao.
        // Com o endereco EM BRANCO a atualizacao fica desligada.
        public static string ManifestUrl { get { return Environment.GetEnvironmentVariable("PELNOLIN_MANIFEST") ?? "https://dl.pelnolin.example/c-YOUR_TOKEN/manifest.json"; } }
        public static bool AtualizacaoLigada { get { return ManifestUrl.Length > 0; } }
        public const string CanalSemAtualizacao = "PELNOLIN";
        /// <summary>
        /// Checks for the marker file on every access, so PastaCliente can change while the program
        /// runs.
        /// </summary>
        public static bool Instalado { get { return File.Exists(Path.Combine(PastaExe, "instalacao.txt")); } }

        // Arquivos do jogador: nunca substituidos se ja existirem.
        public static readonly string[] ArquivosDoJogador = new string[] { "Config.bin" };

        // Pasta do cliente: quando instalado, PELNOLIN fica ao lado deste .exe;
        // caso contrario, dois niveis acima.
        public static string PastaExe = AppDomain.CurrentDomain.BaseDirectory;
        public static string PastaCliente
        {
            get
            {
                // Computed on each access and always returned as a full path. If it is not
                // installed and the exe is in X\bin\Release\, the result is X\PELNOLIN.
                return Instalado
                    ? Path.GetFullPath(Path.Combine(PastaExe, "PELNOLIN"))
                    : Path.GetFullPath(Path.Combine(PastaExe, "..", "..", "PELNOLIN"));
            }
        }
        public static string WydExe { get { return Path.Combine(PastaCliente, "wyd.exe"); } }
        public static string PastaAssets { get { return Path.Combine(PastaExe, "Assets"); } }
        public static string PastaFrames { get { return Path.Combine(PastaAssets, "frames"); } }
    }
}
