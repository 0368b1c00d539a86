/*
 * Checks CDatabaseQC against the server given by the CSqlServerTeste fixture shared through the
 * "SqlServer" collection. It covers what load reads from each table, the key and column-length
 * helpers, and the undo marks. The database must already hold the data the assertions expect, such
 * as norm 2 "ANSI" and component 2 "Rele R1" under folder 1.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using QCImportLib.Database;
using Xunit;

namespace QCImportLib.Tests
{
    [Collection("SqlServer")]
    public class CDatabaseSQLTest
    {
        private CSqlServerTeste _sqlServer;

        public CDatabaseSQLTest(CSqlServerTeste pSqlServer)
        {
            _sqlServer = pSqlServer;
        }

        [Fact]
        public void carregaBancoDoQCInstalado()
        {
            CDatabase db = _sqlServer.criaDatabase();
            CDatabaseQC qc = new CDatabaseQC(db);
            qc.load();

            Assert.Equal(new[] { "Portugues", "English" }, qc.Linguagens.Values.Select(l => l.Nome));
            Assert.Equal("ANSI", qc.Normas[2].Descricao);
            Assert.Equal("FABRICANTE", qc.Propriedades["FABRICANTE"].Campo);
            Assert.Equal("Existentes", qc.Pastas[1].Descricao);
            Assert.Same(qc.Pastas[1], qc.Componentes[2].Pai);
            Assert.Equal("Rele R1", qc.Componentes[2].Descricao);
            Assert.Equal("K1", qc.Componentes[2].CompNorma[2].DwgEsquematico);
            Assert.Same(qc.Relacoes[1], qc.Componentes[2].CompNorma[2].Relacao);
            Assert.Equal("OUTRA", qc.Componentes[2].getPropriedade(0).Valor);

            // The next free key is one above the largest folder or component key; with keys 1 and
            // 2 it is 3.
            Assert.Equal(qc.Pastas.Keys.Concat(qc.Componentes.Keys).Max() + 1, qc.getLastKeyComp());
            DataRow colunaDwg = db.getSchemaColunas().Select("TABLE_NAME = 'BDQC' AND COLUMN_NAME = 'QC_DWG'").Single();
            Assert.Equal(System.Convert.ToInt32(colunaDwg["CHARACTER_MAXIMUM_LENGTH"]), qc.getMaxLengthDwg());
            Assert.Contains(qc.getMaxLengthDwg(), new[] { 20, 254 });
            Assert.True(qc.temCampoMenuLang());
            Assert.Contains("BDQC", db.gettables());

            // o que foi gravado entre marcaUndoInicio e efetuaUndo some; o gravado antes de efetuaModificacoes fica
            qc.marcaUndoInicio();
            db.execute("INSERT INTO BDNORMAS (NORM_KEY, NORM_DESCR) VALUES ('90', 'Desfeita')");
            Assert.Equal(1, db.executeSelect("SELECT * FROM BDNORMAS WHERE NORM_KEY = '90'").Tables[0].Rows.Count);
            // Undo removes row 90. The second mark opens a new span, and efetuaModificacoes keeps
            // what was written in it, so only row 91 remains.
            qc.efetuaUndo();
            qc.marcaUndoInicio();
            db.execute("INSERT INTO BDNORMAS (NORM_KEY, NORM_DESCR) VALUES ('91', 'Gravada')");
            qc.efetuaModificacoes();
            Assert.Equal(new[] { "91" }, db.executeSelect("SELECT NORM_KEY FROM BDNORMAS WHERE NORM_KEY IN ('90', '91')").Tables[0].AsEnumerable().Select(r => r[0].ToString()));
            // Removes row 91 so the next run starts without it.
            db.execute("DELETE FROM BDNORMAS WHERE NORM_KEY = '91'");
            qc.dispose();

            // The constructor itself fails for this database name, raising the SqlClient's
            // SqlException.
            Assert.Throws<SqlException>(() => new CDatabaseQC(_sqlServer.criaDatabase("1_QC__QC_")));
        }
    }
}
