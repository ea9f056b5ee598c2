/*
 * Attribute holding a table name; with no AttributeUsage declared, it can be applied to any
 * target.
 */
using Ferramentas.Database;
using System;

namespace Ferramentas.Database
{
    public class TabelaAttribute : Attribute
    {
        string nome;
        public string Nome { get => nome; set => nome = value; }
        public TabelaAttribute(string nome)
        {
            this.Nome = nome;
        }
    }

}
