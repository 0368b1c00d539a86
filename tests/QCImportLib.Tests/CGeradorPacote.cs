/*
 * Builds test packages on disk. criaDados fills a DataSet with the tables of a package database,
 * and criaZip writes it as dados.xml beside descr.xml and the drawing files. abrePacote then opens
 * such a zip through CPacote in the order the import uses: unpack, read the info, read the
 * database. Keys tie the tables together: BDQC, BDUSER and BDTIPOCOMP rows use the component keys
 * of BDMENUS, and MENU_NIVEL holds the parent folder key, 0 for the root.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace QCImportLib.Tests
{
    // Monta, para os testes, pacotes de importação: um zip com descr.xml, dados.xml e Dados/<norma>/BLOCOS/*.dwg.
    public static class CGeradorPacote
    {
        public const string DESCR = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><package><name>Pacote Teste</name>" +
            "<manufacturer>ACME</manufacturer><author>Fulano</author><description>Contatores ACME</description></package>";

        #region Métodos
        public static string criaPasta()
        {
            // A Guid in the name keeps the folders of different tests and runs apart.
            string pasta = Path.Combine(Path.GetTempPath(), "qcimp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        public static void adicionaTabela(DataSet pDados, string pNome, string pColunas, params string[] pLinhas)
        {
            DataTable dt = pDados.Tables.Add(pNome);
            foreach (string coluna in pColunas.Split(','))
            {
                // Columns are added without a type, so every value is held as a string.
                dt.Columns.Add(coluna);
            }
            foreach (string linha in pLinhas)
            {
                // Fields fill the columns in order, so "1|Portugues|1" gives LANG_KEY 1,
                // LANG_DESCR Portugues and LANG_USE 1; an empty field between two bars becomes an
                // empty string.
                dt.Rows.Add(linha.Split('|'));
            }
        }

        // Pasta "Comandos" (10) > "Contatores" (11) > componentes 20 (contator K1), 21 (contato) e 23 (botão);
        // componente 22 (acessório) direto em "Comandos". 20 tem o acessório 22 e o contato 21.
        public static DataSet criaDados()
        {
            DataSet ds = new DataSet("dados");
            adicionaTabela(ds, "BDLANGUAGE", "LANG_KEY,LANG_DESCR,LANG_USE", "1|Portugues|1", "2|English|0");
            adicionaTabela(ds, "BDNORMAS", "NORM_KEY,NORM_DESCR", "1|IEC");
            adicionaTabela(ds, "BDDIC", "DIC_KEY,DIC_PROMPT,DIC_WIDTH,DIC_FLAG,DIC_FIELD", "1|Fabricante|30|0|FABRICANTE", "2|Codigo|20|0|CODIGO");
            adicionaTabela(ds, "BDMENUS", "MENU_KEY,MENU_NIVEL,MENU_DESCR,MENU_KEY_LANG",
                "10|0|Comandos|1", "11|10|Contatores|1", "20|11|Contator K1|1", "21|11|Contato auxiliar|1", "22|10|Bloco auxiliar|1", "23|11|Botao B1|1");
            // QC_KEY_NOR 1 is the only norm in BDNORMAS, and QC_KEY_TAG 5 or 6 is a key of BDTAGS.
            adicionaTabela(ds, "BDQC", "QC_KEY,QC_KEY_NOR,QC_KEY_TAG,QC_DWG,QC_WIDTH,QC_EXPLODE,QC_LISTA,QC_CONSIST,QC_DWG_2D,QC_DWG_3D,QC_ROTA_AT,QC_EQUIPO,QC_DWG_UN",
                "20|1|5|K1|2.5|S|S|N|K1_2D||N|S|K1_UN", "21|1|5|CT||N|N|N|||N|N|", "22|1|6|AC||N|S|N|||S|N|", "23|1|5|B1||N|S|N|||N|N|");
            adicionaTabela(ds, "BDUSER", "USER_KEY,FABRICANTE,CODIGO", "20|ACME|C-20", "21|ACME|C-21", "22|ACME|C-22", "23|ACME|C-23");
            adicionaTabela(ds, "BDTAGS", "TAG_KEY,TAG_DESCR,TAG_PREFIX,TAG_POSFIX,TAG_DIGITS,TAG_INC", "5|Contator|K||2|1", "6|Acessorio|AC|X|3|2");
            adicionaTabela(ds, "BDTIPOCOMP", "COMP_KEY,TIPO_KEY", "20|2", "21|3", "22|23", "23|8");
            adicionaTabela(ds, "BDVINCL", "VL_KEY_A,VL_KEY_B,VL_QTDE,VL_USAR_REP", "20|22|2|S");
            adicionaTabela(ds, "BDCTOS", "CT_KEY,CT_KEY_A,CT_KEY_B,CT_LIGACAO", "1|20|21|13-14");
            return ds;
        }

        public static string criaZip(string pPasta, DataSet pDados, params string[] pDwgs)
        {
            string zip = Path.Combine(pPasta, "pacote.zip");
            using (ZipArchive arquivo = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            {
                escreve(arquivo, "descr.xml", Encoding.UTF8.GetBytes(DESCR));
                using (MemoryStream ms = new MemoryStream())
                {
                    // The schema is written with the data so that reading the file back restores
                    // the same tables and columns.
                    pDados.WriteXml(ms, XmlWriteMode.WriteSchema);
                    escreve(arquivo, "dados.xml", ms.ToArray());
                }
                foreach (string dwg in pDwgs)
                {
                    // Every drawing goes under the block folder of norm 1, the package's only
                    // norm.
                    escreve(arquivo, "Dados/1/BLOCOS/" + dwg, Encoding.ASCII.GetBytes("pacote " + dwg));
                }
            }
            return zip;
        }

        public static string criaZip(string pPasta)
        {
            // BDQC row 20 also names K1_UN, which gets no file in this zip.
            return criaZip(pPasta, criaDados(), "K1.dwg", "K1_2D.dwg", "CT.dwg", "AC.dwg", "B1.dwg");
        }

        public static void escreve(ZipArchive pArquivo, string pNome, byte[] pConteudo)
        {
            using (Stream s = pArquivo.CreateEntry(pNome).Open())
            {
                s.Write(pConteudo, 0, pConteudo.Length);
            }
        }

        public static CPacote abrePacote(string pZip)
        {
            CPacote pacote = new CPacote(pZip);
            // Unpacks beside the zip, inside the test folder that the test class deletes.
            pacote.descompact(Path.GetDirectoryName(pZip) + "/");
            pacote.loadInfoPackage();
            pacote.loadDatabase();
            return pacote;
        }
        #endregion
    }
}
