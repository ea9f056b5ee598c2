/*
 * Sort directions for results; Nenhuma is the zero value and also BuscaComplexa's initial Ordem.
 */
namespace Ferramentas.Database
{
    public enum TipoOrdem
    {
        Nenhuma,
        Ascendente,
        Descendente,
    }
}
