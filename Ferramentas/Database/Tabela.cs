/*
 * Uses reflection to build the mapping between a model type and its table, then uses that mapping
 * to create model objects from result rows. The constructor names the table after T unless a
 * TabelaAttribute supplies a name. It sorts each public property not marked Ignorar either into
 * the id slot (Identidade attribute or a property named ID) or into the Colunas map. NovoObjeto
 * reads that map back to fill a new T from a DataRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Ferramentas.Database
{
    public class Tabela
    {
        public string Nome { get; set; }
        public bool AutoIncrementoID { get; set; }
        public Type TipoID { get; set; }
        public string ColunaID { get; set; }
        public string PropriedadeID { get; set; }
        /// <summary>
        /// Keys are column names in the chosen case and values are property names; the id property
        /// is kept out of it.
        /// </summary>
        public Dictionary<string, string> Colunas { get; set; }

    }
    /// <summary>
    /// Representa mapeamento de tabela para fazer comparações com o retorno de uma query
    /// </summary>
    public class Tabela<T> : Tabela where T : Modelo, new()
    {
        public Tabela() : this(false) { } //MySQL - Linux é case-Sensitive. Por isso deve-se informar true no construtor ->> new Tabela (true)
        public Tabela(bool capsLock)
        {
            Colunas = new Dictionary<string, string>();
            var tipo = typeof(T);
            Nome = capsLock ? tipo.Name.ToUpper() : tipo.Name.ToLower();
            var atributos = tipo.GetCustomAttributes(typeof(TabelaAttribute), false);
            // A name from TabelaAttribute replaces the derived one as given, with no case change.
            if (atributos.Length > 0) Nome = ((TabelaAttribute)atributos[0]).Nome;

            foreach (System.Reflection.PropertyInfo propriedade in tipo.GetProperties())
            {
                if (!Attribute.IsDefined(propriedade, typeof(IgnorarAttribute)))
                {
                    string propertyName = propriedade.Name;
                    string columnName = propriedade.Name;
                    atributos = propriedade.GetCustomAttributes(typeof(ColunaAttribute), true);
                    // ColunaAttribute overrides the column name; two properties that end at the
                    // same name after the case change make Colunas.Add throw.
                    if (atributos.Length > 0) columnName = ((ColunaAttribute)atributos[0]).Nome;

                    // Each property that qualifies as id overwrites the previous one, so the last
                    // one reflected wins; a property named ID without Identidade leaves
                    // AutoIncrementoID false.
                    if (!Attribute.IsDefined(propriedade, typeof(IdentidadeAttribute)) && propriedade.Name != "ID")
                        Colunas.Add(capsLock ? columnName.ToUpper() : columnName.ToLower(), propertyName);
                    else
                    {
                        TipoID = propriedade.PropertyType;
                        ColunaID = capsLock ? columnName.ToUpper() : columnName.ToLower();
                        PropriedadeID = propertyName;
                        atributos = propriedade.GetCustomAttributes(typeof(IdentidadeAttribute), false);
                        if (atributos.Length > 0) AutoIncrementoID = ((IdentidadeAttribute)atributos[0]).AutoIncremento;
                    }
                }
            }


        }



        public T NovoObjeto(DataRow registro)
        {
            var novo = new T();
            Type tipo = typeof(T);

            PropertyInfo propriedadeID = tipo.GetProperty(PropriedadeID);
            Type tipoID = propriedadeID.PropertyType;
            // The id column must hold text that int.Parse accepts, whatever TipoID is.
            propriedadeID.SetValue(novo, int.Parse(registro[ColunaID].ToString()), null);
            foreach (var c in Colunas)
            {
                var propriedade = tipo.GetProperty(c.Value);
                var t = propriedade.PropertyType;
                // Database nulls leave the property at its default value.
                if (registro[c.Key] == DBNull.Value) continue;

                // Int16 and Int32 go through Convert and accept other numeric cell types, while
                // the other cases unbox directly and need the cell to hold exactly that type.
                // String cells are trimmed, Char takes the first character, and property types not
                // listed stay unset.
                switch (t.FullName)
                {
                    case "System.Int16": propriedade.SetValue(novo, Convert.ToInt16(registro[c.Key]), null); break;
                    case "System.Int32": propriedade.SetValue(novo, Convert.ToInt32(registro[c.Key]), null); break;
                    case "System.Single": propriedade.SetValue(novo, (float)registro[c.Key], null); break;
                    case "System.Double": propriedade.SetValue(novo, (double)registro[c.Key], null); break;
                    case "System.Decimal": propriedade.SetValue(novo, (decimal)registro[c.Key], null); break;
                    case "System.String": propriedade.SetValue(novo, ((string)registro[c.Key]).Trim(), null); break;
                    case "System.DateTime": propriedade.SetValue(novo, (DateTime)registro[c.Key], null); break;
                    case "System.Boolean": propriedade.SetValue(novo, (bool)registro[c.Key], null); break;
                    case "System.Char": propriedade.SetValue(novo, ((string)registro[c.Key])[0], null); break;
                }
            }
            return novo;
        }
    }
}
