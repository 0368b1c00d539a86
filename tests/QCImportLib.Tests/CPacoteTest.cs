/*
 * Checks how CPacote turns a zip into package information and a CDatabaseQC, using packages that
 * CGeradorPacote writes into a temporary folder, which Dispose deletes. One test traces the whole
 * loaded model: components, their norms, accessories and contacts, the folder tree, relations,
 * norms, languages and properties. Other tests feed in broken zips or data sets with a table or
 * column removed, then check which exception is thrown or what still loads. The last test checks
 * that CMontadoraTree mirrors the folder tree and links each node to its item.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using QCImportLib.Database;
using QCImportLib.Entidades;
using QCImportLib.Exceptions;
using Xunit;

namespace QCImportLib.Tests
{
    public class CPacoteTest : IDisposable
    {
        private string _pasta;

        public CPacoteTest()
        {
            _pasta = CGeradorPacote.criaPasta();
        }

        public void Dispose()
        {
            Directory.Delete(_pasta, true);
        }

        [Fact]
        public void abrePacoteCarregaInformacoesEBanco()
        {
            CPacote pacote = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta));

            Assert.Equal("Pacote Teste", pacote.Name);
            Assert.Equal("ACME", pacote.Manufacturer);
            Assert.Equal("Fulano", pacote.Author);
            Assert.Equal("Contatores ACME", pacote.Description);

            CDatabaseQC qc = pacote.QC;
            Assert.NotNull(qc);
            // Component keys are their menu keys: when BDQC is removed, key 20 shows up as the
            // folder "Contator K1".
            Assert.Equal(new[] { 20, 21, 22, 23 }, qc.Componentes.Keys.OrderBy(k => k));

            EComponente k1 = qc.Componentes[20];
            Assert.Equal(TipoComponente.Contator, k1.TipoComponente);
            Assert.Equal(TipoComponente.Acessorio, qc.Componentes[22].TipoComponente);
            // Sorting in descending order puts FABRICANTE=… before CODIGO=… ('F' comes after 'C'),
            // so the check does not depend on the order in which the properties are stored.
            Assert.Equal(new[] { "FABRICANTE=ACME", "CODIGO=C-20" },
                Enumerable.Range(0, k1.getPropriedadesCount()).Select(i => k1.getPropriedade(i).Modelo.Campo + "=" + k1.getPropriedade(i).Valor).OrderByDescending(s => s));

            // K1 has a single norm entry, keyed by package norm 1, which the import test maps to
            // target norm 2.
            EComponenteNorma norma = Assert.Single(k1.CompNorma.Values);
            Assert.Equal(1, k1.CompNorma.Keys.Single());
            // The 3D layout comes back as an empty string, not null.
            Assert.Equal(new[] { "K1", "K1_2D", "", "K1_UN" }, new[] { norma.DwgEsquematico, norma.DwgLayout2D, norma.DwgLayout3D, norma.DwgUnifilar });
            Assert.Equal(2.5, norma.TamanhoSecao);
            Assert.True(norma.BlocoComposto && norma.InsereListagem && norma.Equipotente);
            Assert.False(norma.PrevineTagsIguais || norma.RotacionarAtributos);
            Assert.Equal("K", norma.Relacao.Prefix);
            Assert.Equal("AC", qc.Componentes[22].CompNorma[1].Relacao.Prefix);

            EAcessorio acessorio = k1.getAcessorio(0);
            // Assert.Same requires the accessory to point to the same EComponente object that
            // Componentes holds.
            Assert.Same(qc.Componentes[22], acessorio.Componente);
            Assert.Equal(2, acessorio.Quantidade);
            Assert.True(acessorio.RepUnificada);
            EContato contato = k1.getContato(0);
            Assert.Same(qc.Componentes[21], contato.ComponenteBase);
            Assert.Equal("13-14", contato.Ligacao);

            // cada componente sai do dicionário de pastas e vai para a pasta do seu menu, com a descrição do menu
            Assert.Equal(new[] { 0, 10, 11 }, qc.Pastas.Keys.OrderBy(k => k));
            Assert.Same(qc.Pastas[11], k1.Pai);
            Assert.Equal("Contator K1", k1.Descricao);
            // Folder 10 holds folder 11 first and component 22 second, the same order the tree
            // test sees as "Contatores", then "Bloco auxiliar".
            Assert.Equal(new EItem[] { qc.Pastas[11], qc.Componentes[22] }, new[] { qc.Pastas[10].getItem(0), qc.Pastas[10].getItem(1) });
            Assert.Equal(3, qc.Pastas[11].getItensCount());
            // PastaRaiz, the folder with key 0, holds folder 10 as its first item.
            Assert.Same(qc.Pastas[10], qc.PastaRaiz.getItem(0));

            Assert.Equal(new[] { 5, 6 }, qc.Relacoes.Keys.OrderBy(k => k));
            Assert.Equal(3, qc.Relacoes[6].Digitos);
            Assert.Equal(2, qc.Relacoes[6].Incremento);
            Assert.Equal("X", qc.Relacoes[6].Posfix);
            Assert.Equal("IEC", qc.Normas[1].Descricao);
            Assert.True(qc.Linguagens[1].Ativada);
            Assert.False(qc.Linguagens[2].Ativada);
            Assert.Equal(30, qc.Propriedades["FABRICANTE"].Tamanho);

            System.Data.DataSet tabelas = qc.getTabelasPacote();
            // The package tables number 10 in all, and BDQC has one row for each of the four
            // components.
            Assert.Equal(10, tabelas.Tables.Count);
            Assert.Equal(4, tabelas.Tables["BDQC"].Rows.Count);

            // The zip is a file, so the extraction folder is the only subfolder of _pasta, and
            // dispose removes it.
            string extraido = Directory.GetDirectories(_pasta).Single();
            pacote.dispose();
            Assert.False(Directory.Exists(extraido));
        }

        [Fact]
        public void pacoteInvalidoFalha()
        {
            string naoZip = Path.Combine(_pasta, "naozip.zip");
            File.WriteAllText(naoZip, "isto nao e um zip");
            // A text file with a .zip name fails with the unzip exception, not the invalid-package
            // one.
            Assert.Throws<UnableUnzipFileException>(() => new CPacote(naoZip).descompact(_pasta + "/"));

            string saindo = Path.Combine(_pasta, "saindo.zip");
            using (ZipArchive arquivo = new ZipArchive(File.Create(saindo), ZipArchiveMode.Create))
            {
                // Relative to the extraction subfolder, "../x" would land in _pasta itself;
                // descompact refuses it, and the next check confirms that no x was written there.
                CGeradorPacote.escreve(arquivo, "../x", Encoding.ASCII.GetBytes("x"));
            }
            Assert.Throws<UnableUnzipFileException>(() => new CPacote(saindo).descompact(_pasta + "/"));
            Assert.False(File.Exists(Path.Combine(_pasta, "x")));

            string semDescr = Path.Combine(_pasta, "semdescr.zip");
            using (ZipArchive arquivo = new ZipArchive(File.Create(semDescr), ZipArchiveMode.Create))
            {
                CGeradorPacote.escreve(arquivo, "dados.xml", Encoding.ASCII.GetBytes("<dados/>"));
            }
            CPacote pacote = new CPacote(semDescr);
            pacote.descompact(_pasta + "/");
            // Without descr.xml the unzip still works, but reading the package information throws.
            Assert.Throws<InvalidPackageException>(() => pacote.loadInfoPackage());

            string semDados = Path.Combine(_pasta, "semdados.zip");
            using (ZipArchive arquivo = new ZipArchive(File.Create(semDados), ZipArchiveMode.Create))
            {
                CGeradorPacote.escreve(arquivo, "descr.xml", Encoding.UTF8.GetBytes(CGeradorPacote.DESCR));
            }
            pacote = new CPacote(semDados);
            pacote.descompact(_pasta + "/");
            // descr.xml alone is enough for the information; only loading the database needs
            // dados.xml.
            pacote.loadInfoPackage();
            Assert.Throws<InvalidPackageException>(() => pacote.loadDatabase());
        }

        [Fact]
        public void pacoteSemTabelaOuColunaCarrega()
        {
            // sem BDUSER nem BDTIPOCOMP (nenhuma linha): os componentes vêm do BDQC, com as propriedades vazias e tipo Outro
            DataSet dados = CGeradorPacote.criaDados();
            dados.Tables.Remove("BDUSER");
            dados.Tables.Remove("BDTIPOCOMP");
            CDatabaseQC qc = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta, dados)).QC;
            Assert.Equal(new[] { 20, 21, 22, 23 }, qc.Componentes.Keys.OrderBy(k => k));
            // The first property still exists; its value is empty because there are no BDUSER
            // rows.
            Assert.Equal("", qc.Componentes[20].getPropriedade(0).Valor);
            Assert.Equal(TipoComponente.Outro, qc.Componentes[20].TipoComponente);

            // sem BDQC: nenhum componente; os menus ficam como pastas
            dados = CGeradorPacote.criaDados();
            dados.Tables.Remove("BDQC");
            qc = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta, dados)).QC;
            Assert.Empty(qc.Componentes);
            // Menu 20 stays a folder and keeps the component's description.
            Assert.Equal("Contator K1", qc.Pastas[20].Descricao);

            // BDQC sem QC_DWG_UN: os símbolos que não se leem ficam de fora e o resto do pacote carrega
            dados = CGeradorPacote.criaDados();
            dados.Tables["BDQC"].Columns.Remove("QC_DWG_UN");
            qc = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta, dados)).QC;
            // The components drop out, but the norms from the same data set still load.
            Assert.Empty(qc.Componentes);
            Assert.Equal("IEC", qc.Normas[1].Descricao);
        }

        [Fact]
        public void montaTreeMarcaTodosOsItens()
        {
            CPacote pacote = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta));
            using (TreeView tv = new TreeView())
            {
                new CMontadoraTree(tv, "raiz").montaTree(pacote.QC, pacote.Description);

                TreeNode raiz = Assert.Single(tv.Nodes.Cast<TreeNode>());
                Assert.Equal("Contatores ACME", raiz.Text);
                // Each node's Tag is its EItem, and the item's TreeNode points back to the node;
                // the check below covers both directions.
                Assert.Same(pacote.QC.PastaRaiz, raiz.Tag);
                TreeNode comandos = Assert.Single(raiz.Nodes.Cast<TreeNode>());
                // The order follows the folder's items: folder 11 comes before component 22.
                Assert.Equal(new[] { "Contatores", "Bloco auxiliar" }, comandos.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Contator K1", "Contato auxiliar", "Botao B1" }, comandos.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Same(pacote.QC.Componentes[20], comandos.Nodes[0].Nodes[0].Tag);

                TreeNode[] todos = { raiz, comandos, comandos.Nodes[0], comandos.Nodes[1], comandos.Nodes[0].Nodes[0], comandos.Nodes[0].Nodes[1] };
                // montaTree sets Checked, Marcado and the back-link; CImportadorTest relies on
                // Marcado to decide what gets imported.
                Assert.All(todos, n => Assert.True(n.Checked && ((EItem)n.Tag).Marcado && ((EItem)n.Tag).TreeNode == n));
            }
            pacote.dispose();
        }
    }
}
