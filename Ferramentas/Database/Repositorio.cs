/*
 * Maps a model type T to its table and reads, navigates, saves and deletes records through an
 * IClienteDB. Every read builds a SELECT with the client's Construtor and narrows '*' to the
 * mapped columns with SimplificarSELECT. It then runs the query with Query and turns each row into
 * a T through Tabela<T>.NovoObjeto. Navigation steps by the integer id column one row at a time,
 * and Salvar chooses between UPDATE and INSERT from the object's current id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Ferramentas.Database
{
    /// <summary>
    /// Representa uma coleção de dados de um tipo com mapeamento de tabela que pode ser armazenada na memória ou em alguma base persistente
    /// </summary>
    public class Repositorio
    {
        public IClienteDB ClienteDB { get; set; }
    }
    public class Repositorio<T> : Repositorio where T : Modelo, new()
    {
        /// <summary>
        /// Built once per repository from T's properties; supplies the table name, id column, id
        /// property and the column-to-property map that every query uses.
        /// </summary>
        private Tabela<T> tabela { get; set; }

        public Repositorio(IClienteDB clienteDB)
        {
            this.ClienteDB = clienteDB;
            this.tabela = new Tabela<T>(clienteDB.CapsLock);//MySQL - Linux é case-Sensitive. Por isso deve-se informar true no construtor (Visual Fox e financeiro)
        }

        public List<T> BuscarTudo()
        {
            List<T> lista = new List<T>();
            var busca = ClienteDB.Construtor.MontarSELECT_All(tabela.Nome);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            foreach (DataRow registro in tabelaRetorno.Rows)
                lista.Add(tabela.NovoObjeto(registro));
            return lista;
        }

        public List<T> Buscar(string where)
        {
            List<T> lista = new List<T>();
            var busca = ClienteDB.Construtor.MontarSELECT_Where(tabela.Nome, where);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            foreach (DataRow registro in tabelaRetorno.Rows)
                lista.Add(tabela.NovoObjeto(registro));
            return lista;
        }

        /// <summary>
        /// top, where and orderby pass straight into MontarSELECT_TopWhere, so rows come back in
        /// descending orderby order.
        /// </summary>
        public List<T> BuscarTop(int top, string where, string orderby)
        {
            List<T> lista = new List<T>();
            var busca = ClienteDB.Construtor.MontarSELECT_TopWhere(tabela.Nome, where, top, orderby);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            foreach (DataRow registro in tabelaRetorno.Rows)
                lista.Add(tabela.NovoObjeto(registro));
            return lista;
        }

        /// <summary>
        /// Returns null when no row has this id; if several match, the first row is taken.
        /// </summary>
        public T BuscarID(int id)
        {
            var busca = ClienteDB.Construtor.MontarSELECT_Igual<int>(tabela.Nome, tabela.ColunaID, id);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            if (tabelaRetorno.Rows.Count > 0) return tabela.NovoObjeto(tabelaRetorno.Rows[0]);
            else return null;
        }

        /// <summary>
        /// Asks for the smallest id above 0, so records with id 0 or below are never returned.
        /// </summary>
        public T Primeiro()
        {
            var busca = ClienteDB.Construtor.MontarSELECT_Maior<int>(tabela.Nome, tabela.ColunaID, 0);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            if (tabelaRetorno.Rows.Count > 0) return tabela.NovoObjeto(tabelaRetorno.Rows[0]);
            else return null;
        }
        public T Proximo(T atual)
        {
            // The id property must hold an int, since its boxed value is cast straight to int.
            int codAtual = (int)atual.GetType().GetProperty(tabela.PropriedadeID).GetValue(atual, null);
            var busca = ClienteDB.Construtor.MontarSELECT_Maior<int>(tabela.Nome, tabela.ColunaID, codAtual);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas); 
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            if (tabelaRetorno.Rows.Count > 0) return tabela.NovoObjeto(tabelaRetorno.Rows[0]);
            else return null;
        }

        public T Anterior(T atual)
        {
            int codAtual = (int)atual.GetType().GetProperty(tabela.PropriedadeID).GetValue(atual, null);
            var busca = ClienteDB.Construtor.MontarSELECT_Menor<int>(tabela.Nome, tabela.ColunaID, codAtual);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            if (tabelaRetorno.Rows.Count > 0) return tabela.NovoObjeto(tabelaRetorno.Rows[0]);
            else return null;
        }

        /// <summary>
        /// Asks for the largest id below int.MaxValue, so a row holding exactly int.MaxValue is
        /// skipped.
        /// </summary>
        public T Ultimo()
        {
            var busca = ClienteDB.Construtor.MontarSELECT_Menor<int>(tabela.Nome, tabela.ColunaID, int.MaxValue);
            busca = ClienteDB.Construtor.SimplificarSELECT(busca, tabela.ColunaID, tabela.Colunas);
            DataTable tabelaRetorno = ClienteDB.Query(busca);
            if (tabelaRetorno.Rows.Count > 0) return tabela.NovoObjeto(tabelaRetorno.Rows[0]);
            else return null;
        }

        /// <summary>
        /// An id above 0 means an UPDATE of that row; otherwise the object is inserted and its id
        /// property is set in place, which changes the caller's object.
        /// </summary>
        public void Salvar(T atual)
        {

            Type tipo = atual.GetType();
            // Ultimo runs on every save, updates included, to learn the highest existing id; with
            // no rows the next id starts at 1.
            T ultimo = Ultimo();

            int codAtual = (int)tipo.GetProperty(tabela.PropriedadeID).GetValue(atual, null);
            int codUltimo = ultimo != null ? (int)tipo.GetProperty(tabela.PropriedadeID).GetValue(ultimo, null) : 0;
            // The zero-row structure query supplies each column's database type, so every mapped
            // column name must exist in the table, or the indexer yields null and reading DataType
            // throws.
            DataTable estrutura = ClienteDB.PegarEstrutura(tabela.Nome);
            Dictionary<string, KeyValuePair<string, Type>> registro = new Dictionary<string, KeyValuePair<string, Type>>();
            KeyValuePair<string, Type> valor;
            foreach (var c in tabela.Colunas)
            {
                // A null property value becomes an empty string through Convert.ToString before
                // formatting.
                valor = new KeyValuePair<string, Type>(Convert.ToString(tipo.GetProperty(c.Value).GetValue(atual, null)), estrutura.Columns[c.Key].DataType);
                registro.Add(c.Key, valor);
            }

            string strSQL;
            if (codAtual > 0)
            {
                strSQL = ClienteDB.Construtor.MontarUPDATE(tabela.Nome, registro, tabela.ColunaID, codAtual);
            }
            else
            {
                // Without database-generated ids the code assigns last id + 1 itself: with last id
                // 41, the INSERT carries id 42.
                if (!tabela.AutoIncrementoID)
                    registro.Add(tabela.ColunaID, new KeyValuePair<string, Type>((codUltimo + 1).ToString(), typeof(int)));
                strSQL = ClienteDB.Construtor.MontarINSERT(tabela.Nome, registro);
                PropertyInfo propriedadeID = tipo.GetProperty(tabela.PropriedadeID);
                string strID = tabela.AutoIncrementoID ? ClienteDB.Construtor.MontarINSERT_ID(strSQL, tabela.ColunaID) : "";
                // When the engine can return the generated id, the combined INSERT runs through
                // Query, its first cell becomes the object's id, and the method returns without
                // the NonQuery below.
                if (strID.Length > 0)
                {
                    propriedadeID.SetValue(atual, Convert.ToInt32(ClienteDB.Query(strID).Rows[0][0]), null);
                    return;
                }
                // Reached for non-generated ids and for engines with no id-returning form; the
                // property is set before the INSERT actually runs.
                propriedadeID.SetValue(atual, codUltimo + 1, null);
            }
            ClienteDB.NonQuery(strSQL);
        }

        public void Excluir(T atual)
        {
            Type tipo = atual.GetType();
            // Deletes by the object's id alone; other properties play no part.
            int codAtual = (int)tipo.GetProperty(tabela.PropriedadeID).GetValue(atual, null);
            string strSQL;
            strSQL = ClienteDB.Construtor.MontarDELETE(tabela.Nome, tabela.ColunaID, codAtual);
            ClienteDB.NonQuery(strSQL);
        }


    }
}
