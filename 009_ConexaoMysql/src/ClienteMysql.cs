namespace ConexaoMysql
{
    using Ferramentas.Database;
    using MySql.Data.MySqlClient;
    using System.Data;

    public class ClienteMysql : BaseClienteDb, IClienteDB
    {
        public const string STRING_PADRAO = "SERVER=[host];PORT=[cport];DATABASE=[database]; UID=[usuario]; PASSWORD=[senha];Convert Zero Datetime=True; Allow Zero Datetime=False;Character Set=utf8;Connection Timeout=5";
        public ClienteMysql(string usuario, string senha, string database, string host, string cporta = "3306")
        {
            // Each placeholder is replaced with the raw argument text, so the values go into the
            // connection string as given, with no quoting or escaping.
            this.IConexao = new MySqlConnection(STRING_PADRAO
                .Replace("[usuario]", usuario)
                .Replace("[senha]", senha)
                .Replace("[database]", database)
                .Replace("[host]", host)
                .Replace("[cport]", cporta));
            this.CapsLock = false;
            this.Construtor = new ConstrutorSQL(TipoDatabase.MySQL);
        }
        public override DataTable Query(string comando)
        {
            DataTable dt;
            // The cast holds because the constructor always assigns a MySqlConnection; disposing
            // the adapter leaves the shared connection open.
            using (MySqlDataAdapter da = new MySqlDataAdapter(comando, (MySqlConnection)this.IConexao))
            {
                dt = base.Query(da);
            }
            return dt;
        }
        public override int NonQuery(string comando)
        {
            int rowsAffected = 0;
            // Only the command is disposed here; the connection stays owned by the client.
            using (MySqlCommand cmd = new MySqlCommand(comando, (MySqlConnection)this.IConexao))
            { rowsAffected = base.NonQuery(cmd); }
            return rowsAffected;
        }
    }
}
