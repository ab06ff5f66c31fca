using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PelnoLin
{
    /// <summary>Opcoes de video: grava a resolucao escolhida no Config.bin do cliente.</summary>
    internal class FormOpcoes : Form
    {
        internal readonly ComboBox cmbResolucao = new ComboBox();
        internal readonly Button btnSalvar = new Button();
        private readonly Button btnCancelar = new Button();
        private readonly ConfigJogo config = ConfigJogo.Ler();

        public FormOpcoes()
        {
            Text = "Opções de vídeo";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 90);

            // Valores[0] e o indice da resolucao; sem um valido, a da tela
            List<OpcaoResolucao> lista = ModosDeVideo.Suportadas();
            // DropDownList blocks typed text, so SelectedItem is either null or one of the listed
            // OpcaoResolucao objects, which the cast on save relies on.
            cmbResolucao.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbResolucao.DisplayMember = "Texto";
            cmbResolucao.Items.AddRange(lista.ToArray());
            // An index in Config.bin that is not among the supported modes gives null here, and
            // the screen's native resolution is preselected instead.
            cmbResolucao.SelectedItem = lista.FirstOrDefault(o => o.Indice == config.Valores[0]) ?? ModosDeVideo.Nativa(lista);
            cmbResolucao.SetBounds(12, 12, 236, 24);

            btnSalvar.Text = "Salvar";
            btnSalvar.SetBounds(92, 52, 75, 26);
            btnSalvar.Click += (s, e) =>
            {
                // Only Valores[0] is replaced. The other values read from Config.bin are written
                // back as they were.
                config.Valores[0] = (short)((OpcaoResolucao)cmbResolucao.SelectedItem).Indice;
                config.Salvar();
                // DialogResult is set only after Salvar returns, so a save that throws leaves the
                // dialog open.
                DialogResult = DialogResult.OK;
            };
            btnCancelar.Text = "Cancelar";
            btnCancelar.DialogResult = DialogResult.Cancel;
            btnCancelar.SetBounds(173, 52, 75, 26);
            AcceptButton = btnSalvar;
            CancelButton = btnCancelar;
            Controls.AddRange(new Control[] { cmbResolucao, btnSalvar, btnCancelar });
        }
    }
}
