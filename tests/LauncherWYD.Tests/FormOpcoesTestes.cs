using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PelnoLin
{
    public class FormOpcoesTestes
    {
        private static OpcaoResolucao Salvar(int indice)
        {
            var opcoes = new FormOpcoes();
            // PerformClick only raises Click on a button that can be selected, which needs the
            // form shown.
            opcoes.Show();
            OpcaoResolucao antes = (OpcaoResolucao)opcoes.cmbResolucao.SelectedItem;
            opcoes.cmbResolucao.SelectedItem = opcoes.cmbResolucao.Items.Cast<OpcaoResolucao>().First(o => o.Indice == indice);
            opcoes.btnSalvar.PerformClick();
            opcoes.Dispose();
            return antes;
        }

        [Fact]
        public void SalvarTrocaSoAResolucao()
        {
            string cliente = Pastas.Instalada();
            Directory.CreateDirectory(cliente);
            // Bytes 2 and 3 hold Valores[0] in little-endian order, so 5,0 reads as 5. Saving 8
            // must change byte 2 and nothing else.
            byte[] antes = Enumerable.Range(0, 30).Select(i => (byte)(i * 3)).ToArray();
            antes[2] = 5;
            antes[3] = 0;
            File.WriteAllBytes(ConfigJogo.Caminho, antes);

            Assert.Equal(5, Salvar(8).Indice);
            byte[] depois = File.ReadAllBytes(ConfigJogo.Caminho);
            antes[2] = 8;
            Assert.Equal(antes, depois);
        }

        [Fact]
        public void SemConfigBinOuCurtoValemOsPadroes()
        {
            Pastas.Instalada();
            // With no Config.bin, saving writes the defaults with version 7000 and the chosen
            // index in slot 0.
            Salvar(3);
            var padrao = new ConfigJogo();
            ConfigJogo salvo = ConfigJogo.Ler();
            Assert.Equal(7000, salvo.Versao);
            Assert.Equal(new short[] { 3 }.Concat(padrao.Valores.Skip(1)), salvo.Valores);

            // One byte short of the 30-byte file above. The short file is ignored and every
            // default applies.
            File.WriteAllBytes(ConfigJogo.Caminho, new byte[29]);
            ConfigJogo curto = ConfigJogo.Ler();
            Assert.Equal(padrao.Versao, curto.Versao);
            Assert.Equal(padrao.Valores, curto.Valores);
        }
    }
}
