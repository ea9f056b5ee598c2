/*
 * Abstract base for a database client: subclasses supply the connection, the SQL builder and the
 * string forms of Query and NonQuery. This class wraps adapter fills and commands in open and
 * close calls governed by ConexaoAutomatica. Inserir and PegarEstrutura build SQL text through
 * Construtor and pass it to the subclass's string overloads.
 */
using System.Data;

namespace Ferramentas.Database
{
    public abstract class BaseClienteDb
    {
        public bool CapsLock { get; protected set; }
        /// <summary>
        /// When false, each Query and NonQuery call opens the connection before running and closes
        /// it afterwards; when true, they leave the connection as the caller set it.
        /// </summary>
        public bool ConexaoAutomatica { get; set; }
        public IDbConnection IConexao { get; protected set; }
        public ConstrutorSQL Construtor { get; protected set; }

        /// <summary>
        /// Closes only if the open succeeded, so a failed open returns false without a close
        /// attempt.
        /// </summary>
        public bool TestarConexao()
        {
            bool conexao = AbrirConexao();
            if (conexao) FecharConexao();
            return conexao;
        }
        protected DataTable Query(IDbDataAdapter iAdapter)
        {
            if (!ConexaoAutomatica)
                AbrirConexao();

            DataSet dataSet = new DataSet();
            // Closing in finally means a failing Fill still releases the connection before the
            // exception reaches the caller.
            try
            {
                iAdapter.Fill(dataSet);
            }
            finally
            {
                if (!ConexaoAutomatica)
                    FecharConexao();
            }

            // Null when the adapter produced no table, so callers must check before reading rows.
            if (dataSet.Tables.Count > 0)
                return dataSet.Tables[0];
            else
                return null;
        }
        protected int NonQuery(IDbCommand iComando)
        {
            int registrosAfetados = 0;
            
            if (!ConexaoAutomatica)
                AbrirConexao();

            try
            {
                registrosAfetados = iComando.ExecuteNonQuery();
            }
            finally
            {
                if (!ConexaoAutomatica)
                    FecharConexao();
            }

            return registrosAfetados;
        }

        public int Inserir(string tabela, DataRow registro)
        {
            return NonQuery(Construtor.MontarINSERT(tabela, registro));
        }
        public bool AbrirConexao()
        {
            try
            {
                // Any exception from Open is swallowed and reported as false, as is an open that
                // leaves the state anything but Open.
                IConexao.Open();
                if (IConexao.State == ConnectionState.Open)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        public bool FecharConexao()
        {
            try
            {
                IConexao.Close();
                if (IConexao.State == ConnectionState.Closed)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        public DataTable PegarEstrutura(string tabela)
        {
            return Query(Construtor.MontarSELECT_Estrutura(tabela));
        }

        public abstract DataTable Query(string comando);
        public abstract int NonQuery(string comando);
    }
}
