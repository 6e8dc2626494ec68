/*
 * Property-only shape of a section: a text code and its description.
 */
namespace Principal.Classes
{
    public class secaoCarga
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
    }
}
