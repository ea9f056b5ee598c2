/*
 * Comparison kinds for a search condition; Igual is the zero value and so the default.
 */
namespace Ferramentas.Database
{
    public enum TipoBusca
    {
        Igual,
        Maior,
        Menor,
        IgualMaior,
        IgualMenor,
        Diferente
    }
}
