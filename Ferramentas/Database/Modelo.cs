/*
 * Abstract base class that Busca and BuscaComplexa require of T, along with a public parameterless
 * constructor.
 */
namespace Ferramentas.Database
{
    public abstract class Modelo
    {
        protected Modelo()
        {

        }
    }
}
