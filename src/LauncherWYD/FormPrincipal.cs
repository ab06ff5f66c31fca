using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PelnoLin
{
    /// <summary>
    /// Janela sem borda desenhada pelo frame, com as areas de clique por cima dele,
    /// uma linha de status e a barra de progresso da atualizacao.
    /// </summary>
    internal class FormPrincipal : Form
    {
        internal readonly AreaClicavel AreaJogar, AreaOpcoes, AreaFechar;
        internal readonly List<AreaClicavel> Areas = new List<AreaClicavel>();
        private readonly Label lblStatus = new Label();
        private readonly Label lblNovidades = new Label();
        private readonly ProgressBar barra = new ProgressBar();
        /// <summary>
        /// Written on the UI thread when the form closes and read on the download thread, both by
        /// the cancel callback and in the catch.
        /// </summary>
        private volatile bool fechado;

        public FormPrincipal()
        {
            Text = "PelnoLin";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackgroundImage = Image.FromFile(Path.Combine(Cfg.PastaFrames, "principal.png"));
            ClientSize = BackgroundImage.Size;

            AreaJogar = new AreaClicavel(new Rectangle(606, 430, 170, 50), Jogar);
            AreaOpcoes = new AreaClicavel(new Rectangle(420, 430, 170, 50), () =>
            {
                using (var opcoes = new FormOpcoes()) opcoes.ShowDialog(this);
            });
            AreaFechar = new AreaClicavel(new Rectangle(764, 8, 28, 28), Close);
            Areas.AddRange(new[] { AreaJogar, AreaOpcoes, AreaFechar });

            lblNovidades.SetBounds(24, 48, 752, 300);
            lblStatus.SetBounds(24, 360, 752, 20);
            barra.SetBounds(24, 390, 752, 18);
            lblNovidades.BackColor = lblStatus.BackColor = Color.Transparent;
            lblStatus.Text = Cfg.AtualizacaoLigada ? "Clique em Jogar para atualizar." : "Canal " + Cfg.CanalSemAtualizacao;
            Controls.AddRange(new Control[] { lblNovidades, lblStatus, barra });
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Hidden areas are skipped, so a hidden Jogar cannot start a second update while one
            // runs. Where rectangles overlap, the first visible one in Areas wins.
            AreaClicavel area = Areas.FirstOrDefault(a => a.Visivel && a.Rect.Contains(e.Location));
            if (area != null) area.AoClicar();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            fechado = true; // cancela o download em andamento
            base.OnFormClosed(e);
        }

        // Atualiza o cliente (se ligado) fora da tela e inicia o jogo; em erro avisa e libera o Jogar.
        private void Jogar()
        {
            // Stays hidden until the form closes on success or the error handler shows it again.
            AreaJogar.Visivel = false;
            var t = new Thread(() =>
            {
                try
                {
                    if (Cfg.AtualizacaoLigada) Atualizar();
                    // The game runs with the client folder as its working directory.
                    Process.Start(new ProcessStartInfo(Cfg.WydExe) { WorkingDirectory = Cfg.PastaCliente, UseShellExecute = false });
                    NaTela(Close);
                }
                catch (Exception ex)
                {
                    // After the form has closed, nothing is shown, and this includes a download
                    // cancelled by the close.
                    if (!fechado) NaTela(() => { MessageBox.Show(this, ex.Message, Text); AreaJogar.Visivel = true; });
                }
            });
            // A background thread does not keep the process alive once the window is gone.
            t.IsBackground = true;
            t.Start();
        }

        private void Atualizar()
        {
            Manifest m = Atualizador.BaixarManifest();
            NaTela(() =>
            {
                lblStatus.Text = "Canal " + m.canal + ", versão " + m.versao;
                lblNovidades.Text = m.novidades;
            });
            List<ManifestArquivo> pendentes = Atualizador.ArquivosPendentes(m);
            long total = pendentes.Sum(a => a.tamanho);
            // Max throws on an empty list, hence the 0 when nothing is pending.
            Atualizador.VerificarPastaDeDestino(total, pendentes.Count > 0 ? pendentes.Max(a => a.tamanho) : 0);
            long lido = 0;
            foreach (ManifestArquivo arq in pendentes)
            {
                Atualizador.BaixarArquivo(arq, Cfg.ManifestUrl, n =>
                {
                    lido += n;
                    // For example, 150000 bytes read of 300000 gives 50. Min caps the value at 100
                    // if more bytes arrive than the manifest sizes add up to.
                    int porcento = (int)Math.Min(100, lido * 100 / total);
                    // porcento is a fresh local for each call, so the queued UI action shows the
                    // value from that moment, not a later lido.
                    NaTela(() => barra.Value = porcento);
                }, () => fechado);
            }
        }

        private void NaTela(Action acao)
        {
            // BeginInvoke queues the action on the UI thread without waiting, so the worker never
            // blocks on the window.
            BeginInvoke(acao);
        }
    }
}
