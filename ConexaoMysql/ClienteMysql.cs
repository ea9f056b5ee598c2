/*
 * Wraps a MySQL connection for the shared database client base. The constructor fills a
 * connection-string template, stores the connection, sets CapsLock to false and picks a MySQL SQL
 * builder. Query and NonQuery wrap the command text in a MySQL adapter or command, pass it to the
 * base implementation, and dispose of it when that returns.
 */
namespace ConexaoMysql
{
    using Ferramentas.Database;
    using MySql.Data.MySqlClient;
    using System.Data;

    public class ClienteMysql : BaseClienteDb, IClienteDB
    {
        /// <summary>
        /// Every bracketed name except [cport] is overwritten by the builder properties the
        /// constructor sets. The connect timeout is five seconds.
        /// </summary>
        public const string STRING_PADRAO = "SERVER=[host];PORT=[cport];DATABASE=[database]; UID=[usuario]; PASSWORD=[senha];Convert Zero Datetime=True; Allow Zero Datetime=False;Character Set=utf8;Connection Timeout=5";
        public ClienteMysql(string usuario, string senha, string database, string host, string cporta = "3306")
        {
            // The port replaces its placeholder; the other values go through the builder, which
            // quotes them, so a ';' or '=' in the password stays part of the password.
            MySqlConnectionStringBuilder conexao = new MySqlConnectionStringBuilder(STRING_PADRAO.Replace("[cport]", cporta));
            conexao.UserID = usuario;
            conexao.Password = senha;
            conexao.Database = database;
            conexao.Server = host;
            this.IConexao = new MySqlConnection(conexao.ConnectionString);
            this.CapsLock = false;
            this.Construtor = new ConstrutorSQL(TipoDatabase.MySQL);
        }
        public override DataTable Query(string comando)
        {
            DataTable dt;
            // The cast assumes IConexao still holds the MySqlConnection set in the constructor.
            using (MySqlDataAdapter da = new MySqlDataAdapter(comando, (MySqlConnection)this.IConexao))
            {
                dt = base.Query(da);
            }
            return dt;
        }
        public override int NonQuery(string comando)
        {
            int rowsAffected = 0;
            using (MySqlCommand cmd = new MySqlCommand(comando, (MySqlConnection)this.IConexao))
            { rowsAffected = base.NonQuery(cmd); }
            return rowsAffected;
        }
    }
}
