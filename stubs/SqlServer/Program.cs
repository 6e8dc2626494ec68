// Stand-in for Microsoft SQL Server, which cannot be had on these machines. It listens on
// 127.0.0.1, speaks TDS 7.4 as System.Data.SqlClient uses it, and hands each T-SQL statement,
// translated, to SQLite (one database file shared by all connections). A new file is first
// created from db/schema.sql. Usage: SqlServer <port> <database file> <schema.sql>
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        int porta = int.Parse(args[0]);
        Banco.Arquivo = Path.GetFullPath(args[1]);
        if (!File.Exists(Banco.Arquivo))
            Banco.CriarEsquema(File.ReadAllText(args[2]));
        var ouvinte = new TcpListener(IPAddress.Loopback, porta);
        ouvinte.Start();
        Console.WriteLine("SQL Server stand-in em 127.0.0.1," + porta + " (" + Banco.Arquivo + ")");
        while (true)
        {
            TcpClient cliente = ouvinte.AcceptTcpClient();
            new Thread(() => new Sessao(cliente).Executar()) { IsBackground = true }.Start();
        }
    }
}
