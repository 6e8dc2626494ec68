namespace Principal
{
    /// <summary>
    /// Session state shared by the screens: the logged-in user and company, and the values the
    /// search dialogs and the goods-entry dialogs hand back to their callers.
    /// </summary>
    public static class parametros
    {
        public static string usuario = "";
        public static int CodEmpresa;
        /// <summary>Search dialogs: the code chosen (0 = none) and the text searched / chosen.</summary>
        public static int codigo;
        public static string pesquisa = "";
        /// <summary>PesquisaPlanoContas: the plan code chosen ("" = none).</summary>
        public static string codigoplanocontas = "";
        /// <summary>Produto: a product was registered (goods entry reads it after the screen closes).</summary>
        public static bool cadastrouproduto;
        /// <summary>Goods entry: the invoice item was marked as the shop's own consumption.</summary>
        public static bool produtoconsumo;
        /// <summary>Goods entry: stock units in one invoice unit, from EmbalagemEntradaMercadoria.</summary>
        public static decimal quantidadeembalagementrada;
    }
}
