/*
 * Imports a generated package into a target QC and then reads the tables and the drawing folder
 * back to check the result. The target is the shared SQL Server fixture database plus a temporary
 * folder. The constructor builds the package zip and gives the target's norm 2 BLOCOS folder its
 * own K1.dwg, so the import has a file name clash to resolve. abreAlvo and abreEMarcaPacote both
 * run before CImportador.importaPacote, because building the tree is what marks the package items.
 * Each test disposes the target before querying through _leitor, a separate open connection that
 * Dispose closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QCImportLib.Database;
using QCImportLib.Entidades;
using QCImportLib.Exceptions;
using Xunit;

namespace QCImportLib.Tests
{
    /// <summary>
    /// The collection fixture gives every class in "SqlServer" the same server and database, so
    /// rows written by one test are still there for the next, and xUnit runs the tests of one
    /// collection one at a time.
    /// </summary>
    [Collection("SqlServer")]
    public class CImportadorTest : IDisposable
    {
        private CSqlServerTeste _sqlServer;
        private string _pasta;
        private string _blocosAlvo;
        private string _zip;
        /// <summary>
        /// Kept open for the whole test and used only to read back what the importer wrote.
        /// </summary>
        private CDatabase _leitor;

        public CImportadorTest(CSqlServerTeste pSqlServer)
        {
            _sqlServer = pSqlServer;
            _pasta = CGeradorPacote.criaPasta();
            _zip = CGeradorPacote.criaZip(_pasta);
            // pasta do QC de destino: só a norma 2 tem Dados/2/BLOCOS, com um K1 próprio
            _blocosAlvo = Path.Combine(_pasta, "QC", "Dados", "2", "BLOCOS");
            Directory.CreateDirectory(_blocosAlvo);
            File.WriteAllText(Path.Combine(_blocosAlvo, "K1.dwg"), "alvo K1");
            _leitor = _sqlServer.criaDatabase();
            _leitor.open();
        }

        public void Dispose()
        {
            _leitor.dispose();
            Directory.Delete(_pasta, true);
        }

        /// <summary>
        /// Each call opens a new connection whose path is the temporary QC folder, so drawings land
        /// under _pasta/QC/Dados/&lt;norm&gt;/BLOCOS; the caller disposes it.
        /// </summary>
        private CDatabaseQC abreAlvo()
        {
            CDatabase db = _sqlServer.criaDatabase();
            db.Caminho = Path.Combine(_pasta, "QC");
            CDatabaseQC alvo = new CDatabaseQC(db);
            alvo.load();
            return alvo;
        }

        /// <summary>
        /// The TreeView exists only so montaTree can run; building the tree sets the items' Marcado
        /// flags, which the importer reads, and the tree is then thrown away.
        /// </summary>
        private CPacote abreEMarcaPacote()
        {
            CPacote pacote = CGeradorPacote.abrePacote(_zip);
            using (TreeView tv = new TreeView())
            {
                new CMontadoraTree(tv, "").montaTree(pacote.QC, pacote.Description);
            }
            return pacote;
        }

        /// <summary>
        /// The filter text goes into the SQL as it is, so callers put quotes around key values
        /// themselves; only the rows of the first result table come back.
        /// </summary>
        private DataRow[] seleciona(string pTabela, string pFiltro)
        {
            return _leitor.executeSelect("SELECT * FROM " + pTabela + " WHERE " + pFiltro).Tables[0].Select();
        }

        /// <summary>
        /// Single throws when the schema lists no such column, which fails the test.
        /// </summary>
        private int tamanhoColuna(string pTabela, string pColuna)
        {
            return Convert.ToInt32(_leitor.getSchemaColunas().Select("TABLE_NAME = '" + pTabela + "' AND COLUMN_NAME = '" + pColuna + "'").Single()["CHARACTER_MAXIMUM_LENGTH"]);
        }

        /// <summary>
        /// Single also fails the test if no component has the description or two of them share it.
        /// </summary>
        private static EComponente componente(CPacote pPacote, string pDescricao)
        {
            return pPacote.QC.Componentes.Values.Single(c => c.Descricao == pDescricao);
        }

        [Fact]
        public void importaPacoteNoBancoDoQC()
        {
            CDatabaseQC alvo = abreAlvo();
            // These values are read before the import because it takes the next free keys; the
            // root menu must get a key above the last one the target already used.
            int ultimoMenu = alvo.getLastKeyComp() - 1;
            int proximoCto = _leitor.Leitora.getUltimoKey("CT_KEY", "BDCTOS");
            int proximaTag = _leitor.Leitora.getUltimoKey("TAG_KEY", "BDTAGS");
            // The database is shared by the tests, so an earlier import may already have created
            // the Acessorio relation; the key check further down only applies when this import
            // creates it.
            bool tinhaRelacaoAcessorio = seleciona("BDTAGS", "TAG_DESCR = 'Acessorio'").Any();

            CPacote pacote = abreEMarcaPacote();
            EPasta raiz = pacote.QC.PastaRaiz;
            // The map sends package norm 1 to target norm 2, which is why the BDQC rows get
            // QC_KEY_NOR "2".
            new CImportador(pacote.QC, alvo, new Dictionary<int, int> { { 1, 2 } }, 1).importaPacote();
            alvo.dispose();

            // BDMENUS: a raiz e as pastas depois da última chave do destino, os componentes depois delas
            Assert.True(raiz.Key > ultimoMenu);
            Assert.True(pacote.QC.Componentes.Keys.Min() > pacote.QC.Pastas.Keys.Max());
            // Skip(1) drops MENU_KEY. The remaining columns are the parent key, the description
            // and the last column, all read back as strings, and the root's parent is "0".
            Assert.Equal(new object[] { "0", "Contatores ACME", "1" }, seleciona("BDMENUS", "MENU_KEY = '" + raiz.Key + "'").Single().ItemArray.Skip(1));
            foreach (EItem item in pacote.QC.Pastas.Values.Concat<EItem>(pacote.QC.Componentes.Values).Where(i => i != raiz))
            {
                Assert.Equal(new object[] { item.Pai.Key.ToString(), item.Descricao, "1" }, seleciona("BDMENUS", "MENU_KEY = '" + item.Key + "'").Single().ItemArray.Skip(1));
            }

            // BDQC: norma escolhida, relação idêntica reaproveitada, relação nova com a próxima TAG_KEY
            EComponente k1 = componente(pacote, "Contator K1");
            EComponente acessorio = componente(pacote, "Bloco auxiliar");
            EComponente contato = componente(pacote, "Contato auxiliar");
            DataRow qcK1 = seleciona("BDQC", "QC_KEY = '" + k1.Key + "'").Single();
            // QC_KEY_TAG "1" is the Contator relation with prefix K that the fixture seeded; the
            // package's K1 relation matches it, so no new relation is added.
            Assert.Equal(new[] { "2", "1", "K1_2D", "K1_UN" }, new[] { qcK1["QC_KEY_NOR"], qcK1["QC_KEY_TAG"], qcK1["QC_DWG_2D"], qcK1["QC_DWG_UN"] });
            DataRow tagAcessorio = seleciona("BDTAGS", "TAG_DESCR = 'Acessorio'").Single();
            Assert.Equal(tagAcessorio["TAG_KEY"], seleciona("BDQC", "QC_KEY = '" + acessorio.Key + "'").Single()["QC_KEY_TAG"]);
            if (!tinhaRelacaoAcessorio)
            {
                Assert.Equal(proximaTag.ToString(), tagAcessorio["TAG_KEY"]);
            }

            // BDDIC e BDUSER: campo novo criado, campo mais largo alargado, valores gravados
            Assert.Equal("20", seleciona("BDDIC", "DIC_FIELD = 'CODIGO'").Single()["DIC_WIDTH"]);
            // The fixture made FABRICANTE 20 wide and the package declares 30, so both the
            // dictionary entry and the BDUSER column grow. CODIGO did not exist before and is
            // created 20 wide.
            Assert.Equal("30", seleciona("BDDIC", "DIC_FIELD = 'FABRICANTE'").Single()["DIC_WIDTH"]);
            Assert.Equal(new[] { 20, 30 }, new[] { tamanhoColuna("BDUSER", "CODIGO"), tamanhoColuna("BDUSER", "FABRICANTE") });
            DataRow userK1 = seleciona("BDUSER", "USER_KEY = '" + k1.Key + "'").Single();
            Assert.Equal(new[] { "ACME", "C-20" }, new[] { userK1["FABRICANTE"], userK1["CODIGO"] });
            Assert.Equal("2", seleciona("BDTIPOCOMP", "COMP_KEY = '" + k1.Key + "'").Single()["TIPO_KEY"]);
            // The row holds K1, its accessory, the quantity 2, and "S" for the
            // unified-representation flag that is set in the package.
            Assert.Equal(new object[] { k1.Key.ToString(), acessorio.Key.ToString(), "2", "S" }, seleciona("BDVINCL", "VL_KEY_A = '" + k1.Key + "'").Single().ItemArray);
            // The contact row takes the CT_KEY value read before the import.
            Assert.Equal(new object[] { proximoCto.ToString(), k1.Key.ToString(), contato.Key.ToString(), "13-14" }, seleciona("BDCTOS", "CT_KEY_A = '" + k1.Key + "'").Single().ItemArray);

            // redimensionaDescricoes
            Assert.Equal(new[] { 254, 254, 254, 254, 254, 254 }, new[] { tamanhoColuna("BDMENUS", "MENU_DESCR"), tamanhoColuna("BDCTOS", "CT_LIGACAO"),
                tamanhoColuna("BDQC", "QC_DWG"), tamanhoColuna("BDQC", "QC_DWG_2D"), tamanhoColuna("BDQC", "QC_DWG_3D"), tamanhoColuna("BDQC", "QC_DWG_UN") });

            // desenhos copiados; o K1 do pacote, que o destino já tem, foi renomeado (arquivo e QC_DWG)
            string novoK1 = qcK1["QC_DWG"].ToString();
            // The clash with the target's K1.dwg makes the importer add five lowercase letters,
            // for example K1abcde; the file on disk uses the lowercased name, k1abcde.dwg.
            Assert.Matches("^K1[a-z]{5}$", novoK1);
            Assert.Equal("pacote K1.dwg", File.ReadAllText(Path.Combine(_blocosAlvo, novoK1.ToLower() + ".dwg")));
            Assert.Equal("alvo K1", File.ReadAllText(Path.Combine(_blocosAlvo, "K1.dwg")));
            // The count of six includes the target's own K1.dwg, which the import leaves
            // untouched.
            Assert.Equal(6, Directory.GetFiles(_blocosAlvo).Length);
        }

        [Fact]
        public void importaSoOsMarcadosEDesfazAoFalhar()
        {
            CDatabaseQC alvo = abreAlvo();
            CPacote pacote = abreEMarcaPacote();
            // Every component except K1 is unmarked, and so is folder 10. The checks show that the
            // importer still brings in what K1 refers to, together with the folders that hold
            // those items.
            foreach (EComponente c in pacote.QC.Componentes.Values.Where(c => c.Descricao != "Contator K1"))
            {
                c.Marcado = false;
            }
            EPasta comandos = pacote.QC.Pastas[10];
            comandos.Marcado = false;
            new CImportador(pacote.QC, alvo, new Dictionary<int, int> { { 1, 2 } }, 1).importaPacote();
            alvo.dispose();

            // o botão desmarcado fica de fora; o acessório e o contato do contator entram, com as suas pastas
            Assert.Equal(new[] { "Bloco auxiliar", "Contato auxiliar", "Contator K1" },
                pacote.QC.Componentes.Values.Where(c => seleciona("BDQC", "QC_KEY = '" + c.Key + "'").Any()).Select(c => c.Descricao).OrderBy(d => d));
            Assert.Empty(seleciona("BDMENUS", "MENU_KEY = '" + componente(pacote, "Botao B1").Key + "'"));
            Assert.Equal("Comandos", seleciona("BDMENUS", "MENU_KEY = '" + comandos.Key + "'").Single()["MENU_DESCR"]);

            // Dados/1/BLOCOS do destino é um arquivo: a cópia falha e o último passo é desfeito
            // CLog grava em <temp>/<ProductName da biblioteca>.tmp/log.txt
            string log = Path.Combine(Path.GetTempPath(), "QCImportLib.tmp", "log.txt");
            // Only log text written after this offset is searched below; FileInfo.Length throws if
            // the log file does not exist yet.
            long tamanhoLog = new FileInfo(log).Length;
            // "1 = 1" selects every row, so this counts all menus before the failing import.
            int menus = seleciona("BDMENUS", "1 = 1").Length;
            Directory.CreateDirectory(Path.Combine(_pasta, "QC", "Dados", "1"));
            // A file named BLOCOS sits where the importer expects a folder, so copying drawings
            // for norm 1 fails.
            File.WriteAllText(Path.Combine(_pasta, "QC", "Dados", "1", "BLOCOS"), "");
            alvo = abreAlvo();
            CPacote falha = abreEMarcaPacote();
            // Mapping norm 1 to itself sends the drawings to the blocked Dados/1 folder, and the
            // newly opened package has its items marked again.
            Assert.Throws<PackageNotLoadedException>(() => new CImportador(falha.QC, alvo, new Dictionary<int, int> { { 1, 1 } }, 1).importaPacote());
            alvo.dispose();

            // The unchanged menu count and the absence of any norm 1 rows show that the failed
            // import left no database rows behind.
            Assert.Equal(menus, seleciona("BDMENUS", "1 = 1").Length);
            Assert.Empty(seleciona("BDQC", "QC_KEY_NOR = '1'"));
            using (FileStream fs = File.OpenRead(log))
            {
                // Seeking skips the log text written before this step.
                fs.Seek(tamanhoLog, SeekOrigin.Begin);
                Assert.Contains("Erro ao importar", new StreamReader(fs).ReadToEnd());
            }
        }
    }
}
