/*
 * Contract for the three operations each handler implements; Curitiba_NFSe reads carqxml, calls
 * the city web service and writes its reply files under ccaminho.
 */
namespace RenroVio
{
    public interface ISeltara
    {
        /// <summary>
        /// In Curitiba_NFSe, nambiente 1 selects the production endpoint, any other value the pilot
        /// one, and cprefeitura goes unused.
        /// </summary>
        void Gerar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho);

        void Cancelar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho);

        void Consultar(int nambiente, string cprefeitura, string cusuario, string csenha, string carqxml, string ccaminho);
    }
}
