// Stand-in for ACBrLib (native ACBr device/PIX libraries for Windows, not served by any registry).
// A plain stand-in: no device or PSP is driven; it only carries the members the program uses.
namespace ACBrLib.BAL
{
    /// <summary>Scale driver; the program keeps one instance in EstadoBalancaPDV.</summary>
    public class ACBrBAL
    {
    }
}

namespace ACBrLib.PIXCD
{
    /// <summary>PIX dynamic-charge driver; nothing is sent to any PSP.</summary>
    public class ACBrPIXCD : System.IDisposable
    {
        public ACBrPIXCD(string arquivoConfig, string chaveCrypt) { }

        public ConfiguracaoPIXCD Config { get; } = new ConfiguracaoPIXCD();

        public void Dispose() { }
    }

    public class ConfiguracaoPIXCD
    {
        public int ProxyPort { get; set; }
    }
}
