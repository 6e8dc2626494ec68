using System;
using System.Configuration;
using System.Windows.Forms;

namespace Principal
{
    static class Program
    {
        /// <summary>
        /// Starts the screen named on the command line (e.g. CadPIX, Relatorios.ReceberPagarVendas)
        /// with the session taken from App.config.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: ./start NomeDaTela");
                return 1;
            }
            IniciarSessao();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // As the .NET Framework host does: an error a screen leaves unhandled is shown, and Quit ends the program.
            Application.ThreadException += (s, e) =>
            {
                if (new ThreadExceptionDialog(e.Exception).ShowDialog() == DialogResult.Abort) Application.Exit();
            };
            Application.AddMessageFilter(new TeclasProtegidas());
            AbrirTela(args[0]);
            return 0;
        }

        /// <summary>Shows the screen modally, so that dialogs close from their buttons as their callers see them.</summary>
        internal static void AbrirTela(string nome)
        {
            using (var tela = (Form)Activator.CreateInstance(Type.GetType("Principal." + nome, true))) tela.ShowDialog();
        }

        /// <summary>
        /// Mono runs a key's shortcut (a menu's F3, for instance) outside the guard that hands a
        /// handler's error to Application.ThreadException, so the program would end; this runs it inside one.
        /// </summary>
        sealed class TeclasProtegidas : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                var controle = m.Msg == 0x100 ? Control.FromChildHandle(m.HWnd) : null; // WM_KEYDOWN
                if (controle == null) return false;
                try { return controle.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed; }
                catch (Exception e)
                {
                    Application.OnThreadException(e);
                    return true;
                }
            }
        }

        /// <summary>The logged-in user and company, from App.config.</summary>
        internal static void IniciarSessao()
        {
            parametros.usuario = ConfigurationManager.AppSettings["usuario"];
            parametros.CodEmpresa = int.Parse(ConfigurationManager.AppSettings["CodEmpresa"]);
        }
    }
}
