// Substituto (stand-in) do SQL Server do QC instalado, só para esta máquina: não é o SQL Server.
// Escuta em 127.0.0.1 na porta dada, fala a parte do TDS que o System.Data.SqlClient do Mono usa com a
// QCImportLib e entrega o SQL ao SQLite (Microsoft.Data.Sqlite), num arquivo de banco.
// Uso: SqlServerStandIn <porta> <arquivo do banco> <nome do banco> <usuário> <senha> [script do banco novo]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class CPrograma
    {
        public static void Main(string[] pArgs)
        {
            if (pArgs.Length < 5)
            {
                Console.Error.WriteLine("Uso: SqlServerStandIn <porta> <arquivo do banco> <nome do banco> <usuário> <senha> [script do banco novo]");
                Environment.Exit(2);
            }

            string conexao = new SqliteConnectionStringBuilder { DataSource = Path.GetFullPath(pArgs[1]) }.ToString();
            bool bancoNovo = !File.Exists(pArgs[1]);
            using (SqliteConnection sqlite = new SqliteConnection(conexao))
            {
                sqlite.Open();
                SqliteCommand cmd = sqlite.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode=WAL";
                cmd.ExecuteNonQuery();
                if (bancoNovo && pArgs.Length > 5)
                {
                    cmd.CommandText = File.ReadAllText(pArgs[5]);
                    cmd.ExecuteNonQuery();
                }
            }

            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, int.Parse(pArgs[0]));
            ouvinte.Start();
            Console.WriteLine("SqlServerStandIn: 127.0.0.1," + pArgs[0] + " banco " + pArgs[2]);

            while (true)
            {
                TcpClient cliente = ouvinte.AcceptTcpClient();
                CConexaoTds conexaoTds = new CConexaoTds(cliente, conexao, pArgs[2], pArgs[3], pArgs[4]);
                new Thread(conexaoTds.atende) { IsBackground = true }.Start();
            }
        }
    }
}
