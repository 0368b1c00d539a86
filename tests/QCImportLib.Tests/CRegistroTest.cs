/*
 * Exercises CRegistroXml and CRegistroReg, which read the QC settings either from an XML file in
 * the common application data AE folder or from the local machine registry. Each test writes the
 * input it needs, and the constructor records whether the AE folder and which part of the registry
 * key path were missing beforehand. Dispose removes the XML file, the AE folder if the test
 * created it, and the recorded registry key. getDatabaseLocal picks the CDatabase class from the
 * Database value and fills in its connection fields.
 */
using System;
using System.IO;
using Microsoft.Win32;
using QCImportLib.Database;
using QCImportLib.Exceptions;
using QCImportLib.Registro;
using Xunit;

namespace QCImportLib.Tests
{
    public class CRegistroTest : IDisposable
    {
        // forma gravada de "SenhaQC1", calculada com o algoritmo de CDatabaseSQL
        public const string SENHA_GRAVADA = "98_QC__QC_87_QC__QC_93_QC__QC_92_QC__QC_84_QC__QC_104_QC__QC_123_QC__QC_6_QC__QC_";
        private const string CHAVE_QC = @"SOFTWARE\Wow6432Node\NORVAREL\QCGcad";

        private string _pastaAE = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AE");
        /// <summary>
        /// True only when the AE folder was missing, so Dispose never deletes a folder that existed
        /// before the test.
        /// </summary>
        private bool _criouPastaAE;
        private string _chaveCriada = "";

        public CRegistroTest()
        {
            _criouPastaAE = !Directory.Exists(_pastaAE);
            Directory.CreateDirectory(_pastaAE);
            // a primeira chave do caminho que o teste cria é a que ele remove no fim
            foreach (string parte in CHAVE_QC.Split('\\'))
            {
                // The key path is built one segment at a time and the loop stops at the first
                // missing one. For example, if SOFTWARE and Wow6432Node exist but the third
                // segment does not, Dispose removes that three-segment path.
                _chaveCriada += (_chaveCriada == "" ? "" : @"\") + parte;
                if (Registry.LocalMachine.OpenSubKey(_chaveCriada) == null)
                {
                    break;
                }
            }
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(_pastaAE, "AEREG2022SP0.xml"));
            if (_criouPastaAE)
            {
                Directory.Delete(_pastaAE, true);
            }
            // throwOnMissingSubKey is false, so nothing fails when the test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(_chaveCriada, false);
        }

        private CRegistroXml carregaXml(string pDatabase, bool pComDBName = true)
        {
            // Leaving out DBName lets registroXmlFalha provoke XmlIncorrectException.
            File.WriteAllText(Path.Combine(_pastaAE, "AEREG2022SP0.xml"),
                "<registro_ae><local><!-- QC --><item key=\"NetworkQC\" value=\"/qc/rede\"/><item key=\"Database\" value=\"" + pDatabase + "\"/>" +
                "<item key=\"IdiomaMenuSel\" value=\"2\"/><item key=\"libLang\" value=\"0\"/><item key=\"DBServer\" value=\"servidor,1433\"/>" +
                (pComDBName ? "<item key=\"DBName\" value=\"QCLIB\"/>" : "") +
                "<item key=\"DBUser\" value=\"qc\"/><item key=\"DBPass\" value=\"" + SENHA_GRAVADA + "\"/></local></registro_ae>");
            CRegistroXml registro = new CRegistroXml();
            registro.load();
            return registro;
        }

        [Fact]
        public void registroXmlLeConfiguracoesEBanco()
        {
            CRegistroXml registro = carregaXml("SQLSERVER");
            Assert.Equal("/qc/rede", registro.NetworkPath);
            Assert.Equal(CDatabase.TipoDb.SqlServer, registro.DatabaseType);
            Assert.Equal(2, registro.LinguagemQC);
            // libLang "0" in the file comes back as 1 here, while the registry value "3" comes
            // back as 3 in registroWindowsLeChaveDoQC.
            Assert.Equal(1, registro.LinguageCorrenteLib);

            CDatabase db = registro.getDatabaseLocal();
            Assert.IsType<CDatabaseSQL>(db);
            // The password read back is the plain form of SENHA_GRAVADA.
            Assert.Equal(new[] { "/qc/rede", "servidor,1433", "QCLIB", "qc", "SenhaQC1" }, new[] { db.Caminho, db.Servidor, db.Nome, db.Usuario, db.Senha });

            db = carregaXml("LOCALDB").getDatabaseLocal();
            Assert.IsType<CDatabaseLocalDB>(db);
            // For LOCALDB the DBServer value in the file is not used; the server is the default
            // LocalDB instance.
            Assert.Equal(@"(localdb)\MSSQLLocalDB", db.Servidor);
            Assert.Equal("AE2022SP0", db.Nome);

            Assert.IsType<CDatabaseAcess>(carregaXml("MDB").getDatabaseLocal());
        }

        [Fact]
        public void registroXmlFalha()
        {
            // This runs before any XML file is written, so load finds no configuration.
            Assert.Throws<QcNotFoundException>(() => new CRegistroXml().load());
            Assert.Throws<XmlIncorrectException>(() => carregaXml("SQLSERVER", false).getDatabaseLocal());
            Assert.Throws<InvalidDatabaseException>(() => carregaXml("ORACLE").getDatabaseLocal());
        }

        [Fact]
        public void registroWindowsLeChaveDoQC()
        {
            using (RegistryKey qc = Registry.LocalMachine.CreateSubKey(CHAVE_QC + @"\2022SP0\QC"))
            {
                qc.SetValue("NetworkQC", "/qc/rede");
                qc.SetValue("Database", "SQLSERVER");
                qc.SetValue("libLang", "3");
            }
            // The QC key alone is not enough: load also needs its DB subkey, which is created
            // next.
            Assert.Throws<QcNotFoundException>(() => new CRegistroReg().load());

            Registry.LocalMachine.CreateSubKey(CHAVE_QC + @"\2022SP0\QC\DB").Close();
            CRegistroReg registro = new CRegistroReg();
            registro.load();
            Assert.Equal("/qc/rede", registro.NetworkPath);
            Assert.Equal(CDatabase.TipoDb.SqlServer, registro.DatabaseType);
            Assert.Equal(3, registro.LinguageCorrenteLib);
        }
    }
}
