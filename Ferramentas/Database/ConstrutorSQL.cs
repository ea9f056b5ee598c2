/*
 * Builds SQL text for several engines from table names, DataRows or column-to-value dictionaries,
 * and picks dialect syntax from the engine stored in TipoValor. Every value is rendered as a
 * literal by TipoValor.Formatar and spliced into the text with string.Format. Most engine switches
 * fall back to an empty string for an engine they don't list. SimplificarSELECT later rewrites the
 * first '*' of a SELECT into an explicit column list.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Ferramentas.Database
{
    public class ConstrutorSQL
    {
        /// <summary>
        /// Holds both the target engine and the literal formatting; every dialect switch here reads
        /// TipoValor.TipoDatabase.
        /// </summary>
        public TipoValor TipoValor { get; private set; } 


        public ConstrutorSQL(TipoDatabase tipoDb)
        {
            this.TipoValor = new TipoValor(tipoDb);
        }

        public string MontarINSERT(DataRow registro)
        {
            return MontarINSERT(registro.Table.TableName, registro, new List<string>());
        }
        public string MontarINSERT(string tabela, DataRow registro)
        {
            return MontarINSERT(tabela, registro, new List<string>());
        }
        /// <summary>
        /// Skips the single named column; matching ignores case.
        /// </summary>
        public string MontarINSERT(string tabela, DataRow registro, string ignorar)
        {
            return MontarINSERT(tabela, registro, new List<string> { ignorar });
        }

        /// <summary>
        /// Columns and values come from two separate passes over the same table columns with the
        /// same exclusion list, which keeps their positions aligned: for columns id, nome, ativo
        /// and ignorar ["ID"] on MySQL the result is INSERT INTO t(nome,ativo) VALUES ('x',TRUE).
        /// </summary>
        public string MontarINSERT(string tabela, DataRow registro, List<string> ignorar)
        {
            return string.Format("INSERT INTO {0}({1}) VALUES ({2})", tabela, MontarColunas(registro, ignorar, false), MontarValores(registro, ignorar, false));
        }



        /// <summary>
        /// Keys become the column list and each (text, type) pair is formatted in the same
        /// enumeration order, so column i always meets value i.
        /// </summary>
        public string MontarINSERT(string tabela, Dictionary<string, KeyValuePair<string, Type>> registro)
        {
            return string.Format("INSERT INTO {0}({1}) VALUES ({2})", tabela, MontarColunas(registro), MontarValores(registro));
        }

        /// <summary>
        /// INSERT that also returns the id the database generated; empty where the engine has no such form.
        /// </summary>
        public string MontarINSERT_ID(string comandoInsert, string colunaID)
        {
            // Repositorio<T>.Salvar runs the returned text through Query and reads the new id from
            // the first cell of the first row.
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.Firebird:
                case TipoDatabase.PostgresSQL:
                    // RETURNING makes the INSERT itself yield the id column, e.g. INSERT INTO
                    // t(nome) VALUES ('x') RETURNING id.
                    return string.Format("{0} RETURNING {1}", comandoInsert, colunaID);
                case TipoDatabase.MySQL:
                    // These engines need a second statement in the same batch to read back the
                    // generated id.
                    return string.Format("{0}; SELECT LAST_INSERT_ID()", comandoInsert);
                case TipoDatabase.SQLServer:
                    return string.Format("{0}; SELECT SCOPE_IDENTITY()", comandoInsert);
                default:
                    return "";
            }
        }


        public string MontarSELECT_All(string tabela)
        {
            return string.Format("SELECT * FROM {0}", tabela);
        }

        public string MontarSELECT_Where(string tabela, string clausulaWhere)
        {
            return string.Format("SELECT * FROM {0} WHERE {1}", tabela, clausulaWhere);
        }

        /// <summary>
        /// Rows come sorted descending by orderby, so the limit keeps the highest values. With top
        /// 5, Firebird gets SELECT FIRST 5 * FROM t WHERE c ORDER BY o desc, MySQL and PostgreSQL
        /// put LIMIT 5 at the end, and any other engine uses TOP 5.
        /// </summary>
        public string MontarSELECT_TopWhere(string tabela, string clausulaWhere, int top, string orderby)
        {
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.Firebird:
                    return string.Format("SELECT FIRST {2} * FROM {0} WHERE {1} ORDER BY {3} desc ", tabela, clausulaWhere, top, orderby);
                case TipoDatabase.MySQL:
                case TipoDatabase.PostgresSQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} ORDER BY {3} desc LIMIT {2}", tabela, clausulaWhere, top, orderby);
                default:
                    return string.Format("SELECT TOP {2} * FROM {0} WHERE {1} ORDER BY {3} desc ", tabela, clausulaWhere, top, orderby);
            }
        }
        /// <summary>
        /// Returns at most one row whose column equals valor; valor is formatted from its own
        /// runtime type, so it must not be null. An unlisted engine gets an empty string.
        /// </summary>
        public string MontarSELECT_Igual<T>(string tabela, string coluna, T valor)
        {
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.VisualFoxPRO:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.Firebird:
                    return string.Format("SELECT FIRST 1 * FROM {0} WHERE {1} = {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.MySQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} = {2} ORDER BY {1} LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.SQLServer:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.PostgresSQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} = {2} ORDER BY {1} LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Ascending order with a limit of one yields the smallest value above valor, which is how
        /// Repositorio&lt;T&gt; finds the first and next records: for valor 7 and ids 3, 9 and 12,
        /// the row with 9 comes back.
        /// </summary>
        public string MontarSELECT_Maior<T>(string tabela, string coluna, T valor)
        {
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.VisualFoxPRO:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} > {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.Firebird:
                    return string.Format("SELECT FIRST 1 * FROM {0} WHERE {1} > {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.MySQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} > {2}  ORDER BY {1} LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.SQLServer:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} > {2} ORDER BY {1}", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.PostgresSQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} > {2} ORDER BY {1} LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Replaces only the first '*' with colunaID followed by the dictionary keys in enumeration
        /// order. For id and keys nome and cidade, SELECT * FROM t WHERE x &gt; 1 becomes SELECT
        /// id,nome,cidade FROM t WHERE x &gt; 1. With an empty colunaID no leading comma is added.
        /// </summary>
        public string SimplificarSELECT(string comando, string colunaID, Dictionary<string, string> colunas)
        {
            string colSelect = colunaID;
            foreach (var coluna in colunas)
            {
                if(colSelect.Length>0)
                    colSelect += ",";
                colSelect += coluna.Key;
            }
            return new System.Text.RegularExpressions.Regex(@"\*").Replace(comando, colSelect, 1);
        }

        /// <summary>
        /// Mirror of MontarSELECT_Maior with DESC ordering, which gives the largest value below
        /// valor; for valor 9 and ids 3, 7 and 12, the row with 7 is returned.
        /// </summary>
        public string MontarSELECT_Menor<T>(string tabela, string coluna, T valor)
        {
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.VisualFoxPRO:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < {2} ORDER BY {1} DESC", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.Firebird:
                    return string.Format("SELECT FIRST 1 * FROM {0} WHERE {1} < {2} ORDER BY {1} DESC", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.MySQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} < {2} ORDER BY {1} DESC LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.SQLServer:
                    return string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < {2}  ORDER BY {1} DESC", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                case TipoDatabase.PostgresSQL:
                    return string.Format("SELECT * FROM {0} WHERE {1} < {2} ORDER BY {1} DESC LIMIT 1", tabela, coluna, TipoValor.Formatar(valor.ToString(), valor.GetType()));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Each form asks for zero rows, so only the column schema comes back; FoxPro gets there
        /// with a condition that is always false.
        /// </summary>
        public string MontarSELECT_Estrutura(string tabela)
        {
            switch (TipoValor.TipoDatabase)
            {
                case TipoDatabase.VisualFoxPRO:
                    return string.Format("SELECT * FROM {0} WHERE .F.", tabela);
                case TipoDatabase.Firebird:
                    return string.Format("SELECT FIRST 0 * FROM {0}", tabela);
                case TipoDatabase.MySQL:
                    return string.Format("SELECT * FROM {0} LIMIT 0", tabela);
                case TipoDatabase.SQLServer:
                    return string.Format("SELECT top 0 * FROM {0}", tabela);
                case TipoDatabase.PostgresSQL:
                    return string.Format("SELECT * FROM {0} LIMIT 0", tabela);
                default:
                    return "";
            }
        }

        /// <summary>
        /// SET pairs come from MontarValoresUpdate and the key is written as a bare integer, e.g.
        /// UPDATE t SET nome='x',ativo=1 WHERE id=7 on SQL Server.
        /// </summary>
        public string MontarUPDATE(string tabela, Dictionary<string, KeyValuePair<string, Type>> registro, string colunaID, int valorID)
        {
            return string.Format("UPDATE {0} SET {1} WHERE {2}={3}", tabela, MontarValoresUpdate(registro), colunaID, valorID.ToString());
        }

        public string MontarDELETE(string tabela, string colunaID, int valorID)
        {
            return string.Format("DELETE FROM {0} WHERE {1}={2}", tabela, colunaID, valorID.ToString());
        }

        /// <summary>
        /// incluir flips the list's meaning: false drops the listed columns and true keeps only
        /// them. Names are compared in lower case, so with list ["ID"] and columns id and nome,
        /// false gives nome and true gives id. Output keeps the table's column order.
        /// </summary>
        public string MontarColunas(DataRow registro, List<string> colunas, bool incluir)
        {
            colunas = colunas.ConvertAll(c => c.ToLower());
            string columns = string.Empty;
            foreach (DataColumn column in registro.Table.Columns)
            {
                if (colunas.Contains(column.ColumnName.ToLower()) & !incluir)
                {
                    //excluiu
                    continue;
                }
                else if (!colunas.Contains(column.ColumnName.ToLower()) & incluir)
                {
                    //incluiu
                    continue;
                }

                if (columns.Length > 0)
                    columns += ",";
                columns += column.ColumnName;
            }
            return columns;
        }
        /// <summary>
        /// Applies the same filter as MontarColunas, so both must get the same list and flag for
        /// values to line up with columns; each cell goes through ToString and is formatted by its
        /// column's DataType.
        /// </summary>
        public string MontarValores(DataRow registro, List<string> colunas, bool incluir)
        {
            colunas = colunas.ConvertAll(c => c.ToLower());
            string values = string.Empty;
            foreach (DataColumn column in registro.Table.Columns)
            {
                if (colunas.Contains(column.ColumnName.ToLower()) & !incluir)
                {
                    //excluiu
                    continue;
                }
                else if (!colunas.Contains(column.ColumnName.ToLower()) & incluir)
                {
                    //incluiu
                    continue;
                }

                if (values.Length > 0)
                    values += ",";
                values += TipoValor.Formatar(registro[column.ColumnName].ToString(), column.DataType);
            }
            return values;
        }

        public string MontarColunas(Dictionary<string, KeyValuePair<string, Type>> registro)
        {
            string columns = string.Empty;
            foreach (var column in registro)
            {
                if (columns.Length > 0)
                    columns += ",";
                columns += column.Key;
            }
            return columns;
        }
        public string MontarValores(Dictionary<string, KeyValuePair<string, Type>> registro)
        {
            string values = string.Empty;
            foreach (var column in registro)
            {
                if (values.Length > 0)
                    values += ",";
                // Value.Key holds the text and Value.Value the type that decides how Formatar
                // renders it.
                values += TipoValor.Formatar(column.Value.Key.ToString(), column.Value.Value);
            }
            return values;
        }
        /// <summary>
        /// Produces col=literal pairs separated by commas in enumeration order; an empty dictionary
        /// yields an empty SET list.
        /// </summary>
        public string MontarValoresUpdate(Dictionary<string, KeyValuePair<string, Type>> registro)
        {
            string values = string.Empty;
            foreach (var column in registro)
            {
                if (values.Length > 0)
                    values += ",";
                    values += string.Format("{0}={1}", column.Key, TipoValor.Formatar(column.Value.Key.ToString(), column.Value.Value));
                
                
            }
            return values;
        }
    }
}
