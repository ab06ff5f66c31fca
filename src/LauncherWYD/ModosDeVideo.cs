/*
 * Lists the resolutions from a fixed table that the current display reports in 32-bit colour, and
 * picks the one that matches or fits the display's own resolution. Both methods call the Windows
 * EnumDisplaySettings API with a DEVMODE buffer whose dmSize is set before the calls. Nativa
 * expects the list produced by Suportadas and returns one of its entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelnoLin
{
    internal class OpcaoResolucao
    {
        /// <summary>
        /// Value from the table row, carried into the option unchanged; it does not follow the
        /// order of the sizes.
        /// </summary>
        public int Indice;
        public int Largura;
        public int Altura;
        public string Texto { get { return Largura + " x " + Altura; } }
    }

    // Le os modos de video que a tela do PC informa e oferece so os suportados.
    internal static class ModosDeVideo
    {
        // indice, largura, altura
        private static readonly int[,] Tabela = new int[,] {
            {3, 800, 600}, {8, 1024, 768}, {4, 1366, 768}, {5, 1600, 900}, {6, 1920, 1080}, {7, 2560, 1440}
        };

        // a resolucao da tela segundo o Windows: tenta primeiro o modo gravado
        // no registro (-2) e depois o modo atual (-1).
        public static OpcaoResolucao Nativa(List<OpcaoResolucao> validas)
        {
            // Stays 0x0 when neither query succeeds, so no option matches and the fallback returns
            // the last list entry.
            int largura = 0, altura = 0;
            try
            {
                int[] modos = new int[] { -2, -1 };
                foreach (int num in modos)
                {
                    DEVMODE dm = new DEVMODE();
                    dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                    if (EnumDisplaySettings(null, num, ref dm) && dm.dmPelsWidth > 0)
                    {
                        largura = dm.dmPelsWidth;
                        altura = dm.dmPelsHeight;
                        break;
                    }
                }
            }
            catch { }

            // Example: a 1680x1050 display has no exact entry; 800x600, 1024x768, 1366x768 and
            // 1600x900 fit inside it, and 1600x900 wins by area. When nothing fits, the last entry
            // of validas is returned.
            OpcaoResolucao igual = validas.FirstOrDefault(o => o.Largura == largura && o.Altura == altura);
            if (igual != null) return igual;

            // resolucao que o cliente nao oferece: usa a maior que caiba dentro dela
            OpcaoResolucao menor = validas
                .Where(o => o.Largura <= largura && o.Altura <= altura)
                .OrderByDescending(o => o.Largura * o.Altura)
                .FirstOrDefault();
            return menor ?? validas[validas.Count - 1];
        }

        public static List<OpcaoResolucao> Suportadas()
        {
            var modosDaTela = new HashSet<string>();
            try
            {
                DEVMODE dm = new DEVMODE();
                dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                // The loop stops when Windows returns false for an index past the last mode; dm is
                // reused across the calls.
                for (int i = 0; EnumDisplaySettings(null, i, ref dm); i++)
                {
                    // Only 32-bit modes count, and the key is width x height, so several refresh
                    // rates of one size collapse into one entry.
                    if (dm.dmBitsPerPel == 32)
                        modosDaTela.Add(dm.dmPelsWidth + "x" + dm.dmPelsHeight);
                }
            }
            catch { modosDaTela.Clear(); }

            var lista = new List<OpcaoResolucao>();
            for (int i = 0; i < Tabela.GetLength(0); i++)
            {
                // An empty set, from a failed or empty enumeration, lets every table row through
                // instead of filtering them all out.
                bool suportada = modosDaTela.Count == 0 || modosDaTela.Contains(Tabela[i, 1] + "x" + Tabela[i, 2]);
                if (suportada)
                    lista.Add(new OpcaoResolucao { Indice = Tabela[i, 0], Largura = Tabela[i, 1], Altura = Tabela[i, 2] });
            }
            if (lista.Count == 0) // nada bateu: deixa 800x600
                lista.Add(new OpcaoResolucao { Indice = 3, Largura = 800, Altura = 600 });
            return lista;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// dmSize carries Marshal.SizeOf of this struct, so the field order and widths decide the
        /// size reported to Windows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
            public int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
            public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel, dmPelsWidth, dmPelsHeight;
            public int dmDisplayFlags, dmDisplayFrequency;
            public int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType;
            public int dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
        }
    }
}
