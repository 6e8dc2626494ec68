// Stand-in for ACBrLib (native ACBr device/PIX libraries for Windows, not served by any registry).
// A plain stand-in: no device or PSP is driven; it only carries the members the program uses.
namespace ACBrLib.BAL
{
    /// <summary>Scale driver; the program keeps one instance in EstadoBalancaPDV.</summary>
    public class ACBrBAL
    {
    }
}
