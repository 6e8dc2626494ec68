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
        static void Main(string[] args)
        {
            IniciarSessao();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run((Form)Activator.CreateInstance(Type.GetType("Principal." + args[0], true)));
        }

        /// <summary>The logged-in user and company, from App.config.</summary>
        internal static void IniciarSessao()
        {
            parametros.usuario = ConfigurationManager.AppSettings["usuario"];
            parametros.CodEmpresa = int.Parse(ConfigurationManager.AppSettings["CodEmpresa"]);
        }
    }
}
