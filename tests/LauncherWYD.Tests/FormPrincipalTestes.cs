using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PelnoLin
{
    public class FormPrincipalTestes
    {
        private static void Clicar(Form form, Rectangle r)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            // OnMouseClick is protected, so it is reached by reflection. Invoke still dispatches
            // to FormPrincipal's override. The click lands at the centre of the rectangle.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { e });
        }

        [Fact]
        public void AbreComOFrameEFecharFecha()
        {
            // The frame path comes from Cfg.PastaExe, here the test output folder where the frame
            // is copied.
            Cfg.PastaExe = Pastas.Saida; // como ao iniciar
            var form = new FormPrincipal();
            form.Show();
            using (Image frame = Image.FromFile(Path.Combine(Pastas.Saida, "Assets", "frames", "principal.png")))
                Assert.Equal(frame.Size, form.ClientSize);

            bool rodou = false;
            form.AreaOpcoes.AoClicar = () => rodou = true;
            // A hidden area's action must not run even when the click falls inside it.
            form.AreaOpcoes.Visivel = false;
            Clicar(form, form.AreaOpcoes.Rect);
            Assert.False(rodou);

            Clicar(form, form.AreaFechar.Rect);
            // Closing a modeless form that has been shown disposes it.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void JogarAtualizaOClienteEIniciaOJogo()
        {
            string servida = Pastas.Nova();
            File.Copy(Path.Combine(Pastas.Saida, "wyd.exe"), Path.Combine(servida, "wyd.exe"));
            Directory.CreateDirectory(Path.Combine(servida, "dados"));
            // A name with accents and a space checks that paths survive URL escaping and the UTF-8
            // manifest.
            File.WriteAllText(Path.Combine(servida, "dados", "Ação nova.txt"), "olá");
            string cliente = Pastas.Instalada();

            string url;
            Process servidor = Pastas.Servir(servida, out url);
            // um erro abre um MessageBox modal: a guarda o fecha para o teste falhar em vez de travar
            var guarda = new System.Windows.Forms.Timer { Interval = 20000 };
            guarda.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close(); };
            guarda.Start();
            try
            {
                // Set before the form exists so the update reads the local server's manifest.
                Environment.SetEnvironmentVariable("PELNOLIN_MANIFEST", url);
                var form = new FormPrincipal();
                form.Show();
                // Calls the action directly, without hit testing.
                form.AreaJogar.AoClicar();
                string iniciado = Path.Combine(cliente, "wyd-iniciado.txt");
                // Up to 400 × 50 ms = 20 s, the same as the guard. DoEvents runs the BeginInvoke
                // callbacks queued for this thread.
                for (int i = 0; i < 400 && !(form.IsDisposed && File.Exists(iniciado)); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.True(form.IsDisposed);
                // The game writes its working directory, which proves it was started in the client
                // folder.
                Assert.Equal(cliente, File.ReadAllText(iniciado));
                foreach (string arquivo in Directory.GetFiles(servida, "*", SearchOption.AllDirectories))
                    Assert.Equal(File.ReadAllBytes(arquivo), File.ReadAllBytes(cliente + arquivo.Substring(servida.Length)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELNOLIN_MANIFEST", null);
                guarda.Dispose();
                servidor.Kill();
            }
        }
    }
}
