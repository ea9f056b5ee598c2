/*
 * Operators for joining conditions; Ou is the zero value, so an unset Busca uses it.
 */
namespace Ferramentas.Database
{
    public enum TipoOperacao
    {
        Ou,
        E,
    }
}
