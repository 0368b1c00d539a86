using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using QCImportLib.Exceptions;

namespace QCImportLib.Database
{
    /// <summary>
    /// A package backed by a single dados.xml file under Caminho. All tables are read into memory
    /// by open().
    /// </summary>
    public class CDatabaseXML: CDatabase
    {
        private DataSet _dados;
        public CDatabaseXML()
        {
            _tipo = CDatabase.TipoDb.XML;
            _dados = null;
        }

        protected override void inicializaLeitoraModificadora()
        {
            _leitora = new CLeitoraDbXML(this);
        }

        public override DataTable getSchemaColunas()
        {
            return null;
        }

        /// <summary>
        /// A missing dados.xml means the folder is not a package. Each call rereads the file and
        /// replaces any data read before.
        /// </summary>
        public override void open()
        {
            if(File.Exists(this.Caminho+"\\dados.xml"))
            {
                _dados = new DataSet();
                _dados.ReadXml(this.Caminho + "\\dados.xml");
            }
            else
            {
                throw new InvalidPackageException();
            }
        }

        /// <summary>
        /// Tables that are absent from the file are skipped, not returned empty. Each table is
        /// copied because a DataTable can belong to only one DataSet. Namespace is set to the table
        /// name.
        /// </summary>
        public override DataSet getAllRowsTables(params string[] pLstNomesTabelas)
        {
            DataSet resultado = new DataSet();

            if (pLstNomesTabelas != null)
            {
                foreach (string nome in pLstNomesTabelas)
                {
                    DataTable tabRes = this.getAllRowsTable(nome);
                    if (tabRes != null)
                    {
                        tabRes.Namespace = nome;
                        resultado.Tables.Add(tabRes.Copy());
                    }
                }
            }

            return resultado;
        }

        /// <summary>
        /// Returns the live table, not a copy. Before open(), _dados is null and this throws.
        /// </summary>
        public override DataTable getAllRowsTable(string pNomeTabela)
        {
            if (_dados.Tables.Contains(pNomeTabela))
                return _dados.Tables[pNomeTabela];

            return null;
        }

        public override DataTable getSimbolos()
        {
            // sem linhas não há tabela no dados.xml: sem BDUSER os símbolos vêm só do BDQC
            DataTable tabSimbolos = this.getAllRowsTable("BDQC");
            DataTable tabUser = this.getAllRowsTable("BDUSER");
            if (tabSimbolos == null || tabUser == null)
                return tabSimbolos;
            // Only keys present in both tables survive this join. Keys missing from BDUSER are
            // read from BDQC alone in CLeitoraDb.componentes.
            return this.mergeTables(tabSimbolos, tabUser, "QC_KEY", "USER_KEY");
        }

  
        /// <summary>
        /// Returns keys present in both BDQC and BDMENUS, trimmed and without duplicates, ordered
        /// by QC_KEY. If either table is absent, the list is empty.
        /// </summary>
        public override List<string> getKeysSimbolos()
        {
            DataTable tab1 = this.getAllRowsTable("BDQC");
            DataTable tab2 = this.getAllRowsTable("BDMENUS");

            List<string> lstRes = new List<string>();
            if (tab1 == null || tab2 == null)
                return lstRes;

            var result = from t1 in tab1.AsEnumerable()
                            join t2 in tab2.AsEnumerable() on t1["QC_KEY"].ToString().Trim() equals t2["MENU_KEY"].ToString().Trim() 
                            orderby (t1["QC_KEY"])
                            group t1 by t1["QC_KEY"] into newResult
                            select new { result=newResult};
            
            foreach (var reg in result)
            {
                if (!lstRes.Contains(reg.result.Key.ToString().Trim()))
                {
                    lstRes.Add(reg.result.Key.ToString().Trim());    
                }
            }

            return lstRes;

        }

        /// <summary>
        /// Inner join on trimmed key text, so rows without a partner on the other side are dropped.
        /// A column name shared by both tables takes its type from pTable1. Its value comes from
        /// pTable2, which is written second.
        /// </summary>
        private DataTable mergeTables(DataTable pTable1, DataTable pTable2, String pChaveColuna1, String pChaveColuna2)
        {

            DataTable tbResultado = new DataTable();

            List<String> lstColuna1 = new List<string>();
            List<String> lstColuna2 = new List<string>();
     
            foreach (DataColumn coluna in pTable1.Columns)
            {
               if ( !tbResultado.Columns.Contains(coluna.ColumnName)) {
                    tbResultado.Columns.Add(coluna.ColumnName, coluna.DataType);
               }
               lstColuna1.Add(coluna.ColumnName);
            }
            foreach (DataColumn coluna in pTable2.Columns)
            {
                if ( !tbResultado.Columns.Contains(coluna.ColumnName)){
                    tbResultado.Columns.Add(coluna.ColumnName, coluna.DataType);
                }
                lstColuna2.Add(coluna.ColumnName);
            }


            var result = from t1 in pTable1.AsEnumerable()
                         join t2 in pTable2.AsEnumerable() on t1[pChaveColuna1].ToString().Trim() equals t2[pChaveColuna2].ToString().Trim()
                         orderby (t1[pChaveColuna1])
                         select new { t1, t2 };

            foreach (var items in result)
            {
                DataRow novaLinha = tbResultado.NewRow();
                foreach (String coluna1 in lstColuna1)
                {
                    novaLinha[coluna1] = items.t1[coluna1];
                }
                foreach (String coluna2 in lstColuna2)
                {
                    novaLinha[coluna2] = items.t2[coluna2];
                }
                tbResultado.Rows.Add(novaLinha);
            }
    
            return tbResultado;
        }
    }
   
}
