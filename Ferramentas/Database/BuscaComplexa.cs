/*
 * Groups several Busca conditions for the same model type, with an optional sort direction and the
 * property to sort by.
 */
using System.Collections.Generic;

namespace Ferramentas.Database
{
    public class BuscaComplexa<T> where T : Modelo, new()
    {

        /// <summary>
        /// Public field that starts as an empty list rather than null.
        /// </summary>
        public List<Busca<T>> ListaBuscas = new List<Busca<T>>();
        public TipoOrdem Ordem { get => ordem; set => ordem = value; }
        public string PropriedadeOrdem { get => propriedadeOrdem; set => propriedadeOrdem = value; }
        
        private TipoOrdem ordem = TipoOrdem.Nenhuma;
        private string propriedadeOrdem;
    }
}
