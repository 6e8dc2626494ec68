/*
 * Property-only user record in which every field, codigoVendedor included, is a plain string.
 */
namespace Principal.Classes
{
    public class usuarioCarga
    {
        public string codigo { get; set; }
        public string usuario { get; set; }
        public string senha { get; set; }
        public string codigoVendedor { get; set; }
    }
}
