/*
 * Reads and writes a 30-byte settings file in the client folder, made of a 16-bit version followed
 * by 14 16-bit values. Reading falls back to built-in defaults when the file is missing, short or
 * unreadable.
 */
using System;
using System.IO;

namespace PelnoLin
{
    /// <summary>
    /// Arquivo binario que o proprio cliente le: versao (Int16) + 14 campos Int16, little-endian.
    /// </summary>
    internal class ConfigJogo
    {
        public short Versao = 7000;
        public short[] Valores = new short[]
        {
            7,
            2,
            70,
            70,
            -1,
            57,
            2,
            1,
            1,
            1,
            0,
            0,
            0,
            1
        };

        public static string Caminho { get { return Path.Combine(Cfg.PastaCliente, "Config.bin"); } }

        public static ConfigJogo Ler()
        {
            var cfg = new ConfigJogo();
            try
            {
                byte[] d = File.ReadAllBytes(Caminho);
                // A file under 30 bytes keeps every default, and any bytes past 30 are ignored.
                if (d.Length >= 2 + 14 * 2)
                {
                    // BitConverter uses the machine's byte order.
                    cfg.Versao = BitConverter.ToInt16(d, 0);
                    for (int i = 0; i < 14; i++) cfg.Valores[i] = BitConverter.ToInt16(d, 2 + i * 2);
                }
            }
            catch { }
            return cfg;
        }

        public void Salvar()
        {
            byte[] d = new byte[2 + 14 * 2];
            BitConverter.GetBytes(Versao).CopyTo(d, 0);
            for (int i = 0; i < 14; i++) BitConverter.GetBytes(Valores[i]).CopyTo(d, 2 + i * 2);
            Directory.CreateDirectory(Path.GetDirectoryName(Caminho));
            // Writing a temporary file first means a failed write leaves the existing file intact.
            string tmp = Caminho + ".tmp";
            File.WriteAllBytes(tmp, d);
            if (File.Exists(Caminho)) File.Delete(Caminho);
            File.Move(tmp, Caminho);
        }
    }
}
