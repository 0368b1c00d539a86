// Substituto (stand-in) do SQL Server do QC instalado, só para esta máquina: não é o SQL Server.
// Reescreve para o SQLite só as formas de T-SQL que a QCImportLib envia: SELECT TOP n, CONVERT(INT, x),
// ALTER TABLE t ALTER COLUMN c tipo(n), INFORMATION_SCHEMA.COLUMNS e .TABLES e o SET FMTONLY / SET NO_BROWSETABLE
// com que o SqlClient envolve o FillSchema; e diz o tipo de cada coluna de um resultado.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class CTradutorSql
    {
        #region Constantes
        private const RegexOptions OPCOES = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private const string COLUNAS_INFORMATION_SCHEMA =
            "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, " +
            "CASE WHEN instr(p.type, '(') > 0 THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH " +
            "FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type = 'table') AS COLUMNS";

        private const string TABELAS_INFORMATION_SCHEMA =
            "(SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, " +
            "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE " +
            "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%') AS TABLES";
        #endregion

        #region Métodos
        public static string traduz(string pSql, string pNomeBanco, out bool pSoFormato)
        {
            pSoFormato = Regex.IsMatch(pSql, @"SET\s+FMTONLY\s+ON", OPCOES);
            string sql = Regex.Replace(pSql, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", "", OPCOES);
            // Only a TOP at the very start of the text is rewritten, up to the first semicolon;
            // SQL Server also accepts TOP in subqueries, which here reach SQLite unchanged.
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+([^;]*)", "SELECT $2 LIMIT $1", OPCOES);
            sql = Regex.Replace(sql, @"CONVERT\s*\(\s*INT\s*,\s*([^()]*?)\s*\)", "CAST($1 AS INTEGER)", OPCOES);
            string tabelas = string.Format(TABELAS_INFORMATION_SCHEMA, "'" + pNomeBanco.Replace("'", "''") + "'");
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", m => tabelas, OPCOES);
            return Regex.Replace(sql, @"INFORMATION_SCHEMA\.COLUMNS", COLUNAS_INFORMATION_SCHEMA, OPCOES);
        }

        private static string semColchetes(string pNome)
        {
            return pNome.StartsWith("[") ? pNome.Substring(1, pNome.Length - 2).Replace("]]", "]") : pNome;
        }

        private static string identificador(string pNome)
        {
            return "[" + pNome.Replace("]", "]]") + "]";
        }

        // ALTER TABLE t ALTER COLUMN c tipo(n): o SQLite não tem; a tabela é refeita com o novo tipo da coluna.
        public static bool alteraColuna(SqliteCommand pCmd, string pSql)
        {
            Match m = Regex.Match(pSql, @"^\s*ALTER\s+TABLE\s+(\[(?:[^\]]|\]\])+\]|\w+)\s+ALTER\s+COLUMN\s+(\[(?:[^\]]|\]\])+\]|\w+)\s+(\w+\s*\(\s*\d+\s*\))\s*;?\s*$", OPCOES);
            if (!m.Success)
                return false;

            string tabela = semColchetes(m.Groups[1].Value);
            string coluna = semColchetes(m.Groups[2].Value);
            pCmd.CommandText = "SELECT name, type FROM pragma_table_info($tabela)";
            pCmd.Parameters.AddWithValue("$tabela", tabela);
            List<string> definicoes = new List<string>();
            bool achou = false;
            using (SqliteDataReader leitor = pCmd.ExecuteReader())
            {
                while (leitor.Read())
                {
                    bool alterada = leitor.GetString(0).Equals(coluna, StringComparison.OrdinalIgnoreCase);
                    achou |= alterada;
                    definicoes.Add(identificador(leitor.GetString(0)) + " " + (alterada ? m.Groups[3].Value : leitor.GetString(1)));
                }
            }
            pCmd.Parameters.Clear();
            if (!achou)
                throw new SqliteException("Invalid column name '" + coluna + "' in table '" + tabela + "'.", 1);

            string nova = identificador(tabela + "__nova");
            // SQL Server changes the column in place; here the table is rebuilt from column names
            // and declared types only, so keys, defaults and constraints are not carried into the
            // new table.
            pCmd.CommandText = "CREATE TABLE " + nova + " (" + string.Join(", ", definicoes) + "); " +
                "INSERT INTO " + nova + " SELECT * FROM " + identificador(tabela) + "; " +
                "DROP TABLE " + identificador(tabela) + "; " +
                "ALTER TABLE " + nova + " RENAME TO " + identificador(tabela) + ";";
            pCmd.ExecuteNonQuery();
            return true;
        }

        // nvarchar(n) da tabela de origem sai com o seu tamanho n; uma expressão de inteiros sai bigint, as outras nvarchar.
        public static CColuna[] colunas(SqliteCommand pCmd, DataTable pEsquema, List<object[]> pLinhas)
        {
            CColuna[] colunas = new CColuna[pEsquema.Rows.Count];
            using (SqliteCommand tipoDeclarado = pCmd.Connection.CreateCommand())
            {
                tipoDeclarado.Transaction = pCmd.Transaction;
                tipoDeclarado.CommandText = "SELECT type FROM pragma_table_info($tabela) WHERE name = $coluna";
                for (int i = 0; i < colunas.Length; i++)
                {
                    DataRow dr = pEsquema.Rows[i];
                    // SQL Server reports each column's own type, such as int or datetime; here a
                    // column is nvarchar(4000) unless it is declared char(n) or its first non-null
                    // value is an integer.
                    CColuna coluna = new CColuna() { Nome = dr["ColumnName"].ToString(), Tipo = TipoColuna.Texto, Tamanho = 4000 };
                    colunas[i] = coluna;

                    tipoDeclarado.Parameters.Clear();
                    tipoDeclarado.Parameters.AddWithValue("$tabela", dr["BaseTableName"].ToString());
                    tipoDeclarado.Parameters.AddWithValue("$coluna", dr["BaseColumnName"].ToString());
                    Match tamanho = Regex.Match(Convert.ToString(tipoDeclarado.ExecuteScalar()) ?? "", @"char\s*\(\s*(\d+)\s*\)", OPCOES);
                    if (tamanho.Success)
                    {
                        coluna.Tamanho = Math.Min(int.Parse(tamanho.Groups[1].Value), 4000);
                        continue;
                    }

                    foreach (object[] valores in pLinhas)
                    {
                        if (valores[i] is long)
                            coluna.Tipo = TipoColuna.Inteiro;
                        if (!(valores[i] is DBNull))
                            break;
                    }
                }
            }
            return colunas;
        }
        #endregion
    }
}
