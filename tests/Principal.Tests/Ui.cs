using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Principal.Tests
{
    /// <summary>
    /// One WinForms thread for the whole run: each test body runs there, and the message boxes and
    /// dialogs it opens are answered from a timer, as a user would.
    /// </summary>
    static class Ui
    {
        static readonly Control alvo;
        static readonly Exception falha;

        static Ui()
        {
            // The thread only touches locals: a static field here would wait for this constructor.
            var pronto = new ManualResetEventSlim();
            Control controle = null;
            Exception erro = null;
            var thread = new Thread(() =>
            {
                try
                {
                    controle = new Control();
                    controle.CreateControl();
                }
                catch (Exception e) { erro = e; }
                pronto.Set();
                if (erro == null) Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            pronto.Wait();
            alvo = controle;
            falha = erro;
            Program.IniciarSessao();
        }

        public static void Executar(Action corpo, int segundos = 60)
        {
            if (falha != null) throw new InvalidOperationException("Sem WinForms (DISPLAY?)", falha);
            Exception erro = null;
            var fim = new ManualResetEventSlim();
            alvo.BeginInvoke(new Action(() =>
            {
                try { corpo(); }
                catch (Exception e) { erro = e; }
                finally { fim.Set(); }
            }));
            if (!fim.Wait(segundos * 1000))
            {
                alvo.BeginInvoke(new Action(() => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close(); }));
                throw new TimeoutException("A tela não terminou: um diálogo ficou sem resposta.");
            }
            if (erro != null) ExceptionDispatchInfo.Capture(erro).Throw();
        }

        /// <summary>Opens a screen, runs the user's steps on it and returns the messages it showed.</summary>
        public static List<string> NaTela<T>(Func<T> abrir, Action<T> passos, params object[] respostas) where T : Form
        {
            List<string> mensagens = null;
            Executar(() =>
            {
                using (var dialogos = new Dialogos(respostas))
                {
                    T tela = abrir();
                    tela.Show();
                    try { passos(tela); }
                    finally
                    {
                        if (!tela.IsDisposed) tela.Close();
                        mensagens = dialogos.Mensagens.ToList();
                    }
                }
            });
            return mensagens;
        }

        /// <summary>Value of a screen's private control or field, by its name in the code.</summary>
        public static T Campo<T>(object tela, string nome)
        {
            for (var tipo = tela.GetType(); tipo != null; tipo = tipo.BaseType)
            {
                var campo = tipo.GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (campo != null) return (T)campo.GetValue(tela);
            }
            throw new MissingFieldException(tela.GetType().Name, nome);
        }

        /// <summary>A key pressed on the focused control, through the whole WinForms key path.</summary>
        public static void Tecla(Control controle, Keys tecla)
        {
            var winforms = typeof(Control).Assembly;
            var msg = winforms.GetType("System.Windows.Forms.Msg");
            winforms.GetType("System.Windows.Forms.XplatUI")
                .GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { controle.Handle, Enum.ToObject(msg, 0x100), (IntPtr)(int)tecla, IntPtr.Zero });
            Application.DoEvents();
        }

        /// <summary>Types a path into Mono's open or save file dialog and confirms it.</summary>
        public static void EscolherArquivo(Form dialogo, string caminho)
        {
            dialogo.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = caminho;
            dialogo.Controls.OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        /// <summary>In a search dialog, selects the row whose first cell is codigo and confirms it.</summary>
        public static void Escolher(Form pesquisa, object codigo)
        {
            var grade = Campo<DataGridView>(pesquisa, "dgvResultado");
            grade.CurrentCell = grade.Rows.Cast<DataGridViewRow>().Single(r => r.Cells[0].Value.ToString() == codigo.ToString()).Cells[0];
            Campo<Button>(pesquisa, "btnSelecionar").PerformClick();
        }

        /// <summary>Calls a screen's private handler or method.</summary>
        public static object Chamar(object tela, string nome, params object[] args) =>
            tela.GetType().GetMethod(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(tela, args);
    }

    /// <summary>
    /// Answers what a screen opens while a test runs: each message box in turn with the next
    /// DialogResult given (OK when none is left), each other dialog with the next Action given.
    /// The texts of the message boxes are kept in Mensagens.
    /// </summary>
    sealed class Dialogos : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        readonly Queue<object> respostas;
        readonly HashSet<Form> vistos = new HashSet<Form>();
        public readonly List<string> Mensagens = new List<string>();

        public Dialogos(params object[] respostas)
        {
            this.respostas = new Queue<object>(respostas);
            timer.Tick += delegate { Responder(); };
            timer.Start();
        }

        void Responder()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Modal || vistos.Contains(f) || !f.Visible) continue;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    vistos.Add(f);
                    Mensagens.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                    f.DialogResult = respostas.Count > 0 && respostas.Peek() is DialogResult ? (DialogResult)respostas.Dequeue() : DialogResult.OK;
                }
                else if (respostas.Count > 0 && respostas.Peek() is Action<Form> acao)
                {
                    vistos.Add(f);
                    respostas.Dequeue();
                    // Run after this tick: a timer does not tick again while its handler runs, and
                    // the action may open message boxes of its own.
                    f.BeginInvoke(acao, f);
                }
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
