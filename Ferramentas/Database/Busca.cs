/*
 * Holds one search condition: a property name, a comparison kind, an operator joining it to other
 * conditions and a model instance of type T.
 */
namespace Ferramentas.Database
{
    public class Busca<T> where T : Modelo, new()
    {
        /// <summary>
        /// Defaults to Ou, the zero enum value, until set.
        /// </summary>
        public TipoOperacao Operacao { get => operacao; set => operacao = value; }
        public TipoBusca Tipo { get => tipo; set => tipo = value; }
        public string Propriedade { get => propriedade; set => propriedade = value; }
        public T modelo { get => modelo1; set => modelo1 = value; }

        private TipoOperacao operacao;
        private TipoBusca tipo;
        private string propriedade;
        private T modelo1;

    }
}
