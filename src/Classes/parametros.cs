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
    }
}
