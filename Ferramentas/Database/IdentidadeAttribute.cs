/*
 * Attributes read by Tabela<T> when mapping a model: Identidade marks the id property and whether
 * the database generates it, Ignorar drops a property, and Coluna renames its column.
 */
using System;

namespace Ferramentas.Database
{
    public class IdentidadeAttribute : Attribute
    {
        public bool AutoIncremento { get; set; }
        public IdentidadeAttribute(bool autoInc)
        {
            this.AutoIncremento = autoInc;
        }
    }

    public class IgnorarAttribute : Attribute
    {
        public IgnorarAttribute()
        { }
    }

    public class ColunaAttribute : Attribute
    {
        public string Nome { get; set; }
        public ColunaAttribute(string nome)
        {
            this.Nome = nome;
        }
    }
}
