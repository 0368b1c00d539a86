/*
 * Holds the query logic shared by the back ends that use SQL: reading whole tables by name, and
 * reading symbol rows and keys from BDQC joined to BDUSER. All of it runs through executeSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QCImportLib.Database
{
    public abstract class CDatabaseSQLSyntax : CDatabase
    {
        #region Construtor
        public CDatabaseSQLSyntax()
        {
        }
        #endregion

        #region Métodos Abstratos

        public override System.Data.DataSet getAllRowsTables(params string[] pLstNomesTabelas)
        {
            // A null list yields an empty DataSet. Each table is renamed to the requested name,
            // and tables for which getAllRowsTable returns null are skipped.
            System.Data.DataSet ds = new System.Data.DataSet();
            if (pLstNomesTabelas != null)
            {
                foreach (string pNomeTabela in pLstNomesTabelas)
                {
                    System.Data.DataTable dt = getAllRowsTable(pNomeTabela);
                    if (dt != null)
                    {
                        dt.TableName = pNomeTabela;
                        ds.Tables.Add(dt);
                    }
                }
            }
            return ds;
        }

        public override System.Data.DataTable getAllRowsTable(string pNomeTabela)
        {
            // DISTINCT drops duplicate rows, and the table name goes into the SQL text exactly as
            // given.
            System.Data.DataSet ds = executeSelect("SELECT DISTINCT * FROM " + pNomeTabela);
            if (ds != null && ds.Tables.Count > 0)
            {
                // Copy detaches the result from the temporary DataSet, because a DataTable that
                // already belongs to one DataSet cannot be added to another.
                return ds.Tables[0].Copy();
            }
            return null;
        }

        public override System.Data.DataTable getSimbolos()
        {
            // Any failure, including a closed connection, returns null instead of throwing.
            try
            {
                System.Data.DataSet ds = executeSelect("select DISTINCT * from BDQC as a LEFT JOIN BDUSER as b ON b.USER_KEY = a.QC_KEY WHERE NOT a.QC_KEY IS NULL ORDER BY a.QC_KEY");
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public override List<string> getKeysSimbolos()
        {
            try
            {
                System.Data.DataSet ds = executeSelect("select DISTINCT a.QC_KEY from BDQC as a LEFT JOIN BDUSER as b ON b.USER_KEY = a.QC_KEY WHERE NOT a.QC_KEY IS NULL  GROUP BY a.QC_KEY ORDER BY a.QC_KEY");
                List<string> lst = new List<string>();
                if (ds != null && ds.Tables.Count > 0)
                {                    
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        // Keys are trimmed before the duplicate check, so values that differ only
                        // in surrounding spaces, such as " 12" and "12", give a single entry.
                        if (!lst.Contains(dr["QC_KEY"].ToString().Trim()))
                            lst.Add(dr["QC_KEY"].ToString().Trim());
                    }
                }
                return lst;
            }
            catch
            {
            }
            // Null comes back only on an exception; a query without rows gives an empty list.
            return null;
        }
        #endregion
    }
}
