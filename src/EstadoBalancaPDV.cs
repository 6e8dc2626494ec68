/*
 * Static holder of one ACBrBAL instance, a started flag and a shared lock.
 */
namespace Principal
{
    internal static class EstadoBalancaPDV
    {
        internal static ACBrLib.BAL.ACBrBAL Instancia;
        internal static bool Iniciada;
        internal static readonly object Sincronizacao = new object();
    }
}
