/*
 * Lists database kinds and declares IClienteDB, the contract for a database client: connection
 * test, open and close, SQL commands run as strings, and table structure lookup.
 */
namespace Ferramentas.Database
{
    public enum TipoDatabase
    {
        VisualFoxPRO,
        Firebird,
        MySQL,
        SQLServer,
        PostgresSQL
    }

    public interface IClienteDB
    {
        bool CapsLock { get; }
        bool ConexaoAutomatica { get; set; }

        ConstrutorSQL Construtor { get; }

        //conection

        bool TestarConexao();
        bool AbrirConexao();
        bool FecharConexao();

        //helpers

        System.Data.DataTable Query(string comando);
        int NonQuery(string comando);

        /// <summary>
        /// Takes a table name and returns its structure as a DataTable.
        /// </summary>
        System.Data.DataTable PegarEstrutura(string tabela);

    }

}
