/*
 * Builds the server project under stubs with dotnet build, starts it on a free local port and
 * waits until the port accepts connections. It then seeds the rows that the import tests build on.
 * criaDatabase hands out unopened SQL Server connections to that server with the fixed name, user
 * and stored password. Dispose clears the connection pools, kills the process and deletes the
 * temporary folder. CColecaoSqlServer binds the "SqlServer" collection name to this fixture, so
 * one instance serves every test class in that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QCImportLib.Database;
using Xunit;

namespace QCImportLib.Tests
{
    // Sobe o substituto do SQL Server (stubs/SqlServerStandIn) uma vez para os testes que o usam, numa porta
    // livre desta máquina e num banco novo (stubs/QCSchema.sql), com o conteúdo de um QC instalado.
    public class CSqlServerTeste : IDisposable
    {
        public const string NOME = "QCLIB";
        public const string USUARIO = "qc";

        private Process _standIn;
        private string _pasta;
        private int _porta;

        public CSqlServerTeste()
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the output folder until it finds a directory with a stubs subfolder;
            // trimming the trailing '/' makes GetDirectoryName step up to the parent instead of
            // returning the same folder.
            while (!Directory.Exists(Path.Combine(raiz, "stubs")))
            {
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            }
            _pasta = CGeradorPacote.criaPasta();
            string saida = Path.Combine(_pasta, "standin");
            using (Process build = dotnet("build \"" + Path.Combine(raiz, "stubs", "SqlServerStandIn") + "\" -o \"" + saida + "\""))
            {
                // The build has to finish before the compiled dll can be started.
                build.WaitForExit();
            }

            // Port 0 lets the system pick a free port; the listener is then stopped so the server
            // process can bind that port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            _porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            _standIn = dotnet("\"" + Path.Combine(saida, "SqlServerStandIn.dll") + "\" " + _porta + " \"" + Path.Combine(_pasta, "qc.db") + "\" " +
                NOME + " " + USUARIO + " SenhaQC1 \"" + Path.Combine(raiz, "stubs", "QCSchema.sql") + "\"");
            // Polls up to 300 times, 100 ms apart, which is about 30 seconds; if the port never
            // opens, the loop simply ends.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", _porta).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            CDatabase db = criaDatabase();
            db.open();
            // FABRICANTE is seeded 20 wide so the import can widen it to 30. TAG_KEY 1 'Contator'
            // with prefix K is the relation the package's K1 reuses, and BDQC row 2 already uses
            // drawing K1 under norm 2.
            db.execute("INSERT INTO BDDIC (DIC_KEY,DIC_PROMPT,DIC_WIDTH,DIC_FLAG,DIC_FIELD) VALUES ('1','Fabricante','20','0','FABRICANTE');" +
                "ALTER TABLE BDUSER ADD [FABRICANTE] nvarchar(20);" +
                "INSERT INTO BDMENUS (MENU_KEY,MENU_NIVEL,MENU_DESCR,MENU_KEY_LANG) VALUES ('1','0','Existentes','1'), ('2','1','Rele R1','1');" +
                "INSERT INTO BDQC (QC_KEY,QC_KEY_NOR,QC_KEY_TAG,QC_DWG,QC_WIDTH,QC_EXPLODE,QC_LISTA,QC_CONSIST,QC_DWG_2D,QC_DWG_3D,QC_ROTA_AT,QC_EQUIPO,QC_DWG_UN) " +
                "VALUES ('2','2','1','K1','0','N','S','N','','','N','N','');" +
                "INSERT INTO BDUSER (USER_KEY,FABRICANTE) VALUES ('2','OUTRA');" +
                "INSERT INTO BDTAGS (TAG_KEY,TAG_DESCR,TAG_PREFIX,TAG_POSFIX,TAG_DIGITS,TAG_INC) VALUES ('1','Contator','K','','2','1');" +
                "INSERT INTO BDTIPOCOMP (COMP_KEY,TIPO_KEY) VALUES ('2','14')");
            db.dispose();
        }

        private static Process dotnet(string pArgumentos)
        {
            // UseShellExecute is false, so dotnet is started directly rather than through the
            // shell.
            return Process.Start(new ProcessStartInfo("dotnet", pArgumentos) { UseShellExecute = false });
        }

        public CDatabase criaDatabase(string pSenhaGravada = CRegistroTest.SENHA_GRAVADA)
        {
            CDatabase db = CDatabase.databaseFactory(CDatabase.TipoDb.SqlServer);
            // SQL Server takes the port after a comma in the server name.
            db.Servidor = "127.0.0.1," + _porta;
            db.Nome = NOME;
            db.Usuario = USUARIO;
            // The default is the stored password form from CRegistroTest, while the server itself
            // was started with the plain password.
            db.Senha = pSenhaGravada;
            return db;
        }

        public void Dispose()
        {
            // Pooled connections are cleared before the server process is killed.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            _standIn.Kill();
            _standIn.WaitForExit();
            Directory.Delete(_pasta, true);
        }
    }

    [CollectionDefinition("SqlServer")]
    public class CColecaoSqlServer : ICollectionFixture<CSqlServerTeste>
    {
    }
}
