/*
 * Integration tests for ClienteMysql and the generic Repositorio against a live MySQL server,
 * covering connection handling, raw queries and inserts, and a save, search, navigate and delete
 * cycle over the Cliente model. Each test drops and recreates its own table, so the tests can run
 * in any order against the same database. The constructor sets the pt-BR culture, whose decimal
 * separator is a comma, so the tests also show that decimals and dates survive the trip to and
 * from the server under that culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using ConexaoMysql;
using Ferramentas.Database;
using Xunit;

namespace Testes.ConexaoMysql
{
    /// <summary>
    /// Identidade(false) marks Codigo as the key without auto increment; the test below expects
    /// Salvar to hand out the codes itself.
    /// </summary>
    [Tabela("cliente_teste")]
    public class Cliente : Modelo
    {
        [Identidade(false)] public int Codigo { get; set; }
        /// <summary>
        /// Stored in column nome_cliente, not under the property name.
        /// </summary>
        [Coluna("nome_cliente")] public string Nome { get; set; }
        public decimal Limite { get; set; }
        public DateTime Cadastro { get; set; }
        public bool Ativo { get; set; }
        /// <summary>
        /// Never written to the table, so a read back always gives null.
        /// </summary>
        [Ignorar] public string Observacao { get; set; }
    }

    /// <summary>Contra o MariaDB que stubs/preparar.sh inicia; endereço e conta vêm das variáveis MYSQL_*.</summary>
    public class ClienteMysqlTeste
    {
        /// <summary>
        /// The environment variable if set, otherwise the given default.
        /// </summary>
        static string Conf(string nome, string padrao) { return Environment.GetEnvironmentVariable(nome) ?? padrao; }

        /// <summary>
        /// Also used by ConstrutorSQLTeste; the senha argument lets a test force a wrong or unusual
        /// password while the other settings still come from the environment.
        /// </summary>
        public static ClienteMysql NovoCliente(string senha = null)
        {
            return new ClienteMysql(Conf("MYSQL_USUARIO", "seltara"), senha ?? Conf("MYSQL_SENHA", "seltara"),
                Conf("MYSQL_BANCO", "seltara_teste"), Conf("MYSQL_HOST", "localhost"), Conf("MYSQL_PORTA", "3306"));
        }

        public ClienteMysqlTeste() { Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR"); }

        [Fact]
        public void ConectaETrataSenhaErrada()
        {
            var cliente = NovoCliente();
            Assert.True(cliente.TestarConexao());
            Assert.True(cliente.AbrirConexao());
            Assert.Equal(ConnectionState.Open, cliente.IConexao.State);
            Assert.True(cliente.FecharConexao());
            // A wrong password gives false instead of an exception.
            Assert.False(NovoCliente("senha-errada").TestarConexao());
            // A password containing ';' and '=' must come back whole when the connection string is
            // parsed, so it cannot be split into extra keys.
            Assert.Equal("a;b=c", new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(NovoCliente("a;b=c").IConexao.ConnectionString).Password);
        }

        [Fact]
        public void QueryNonQueryEstruturaEInserir()
        {
            var cliente = NovoCliente();
            cliente.NonQuery("DROP TABLE IF EXISTS avulsa");
            cliente.NonQuery("CREATE TABLE avulsa (id INT PRIMARY KEY, texto VARCHAR(40))");
            // An empty table carrying the column types, used as the template for the row that
            // Inserir writes.
            DataTable estrutura = cliente.PegarEstrutura("avulsa");
            Assert.Equal(0, estrutura.Rows.Count);
            Assert.Equal(typeof(string), estrutura.Columns["texto"].DataType);
            DataRow linha = estrutura.NewRow();
            linha["id"] = 1;
            // A single quote and a backslash both need escaping in a MySQL literal; reading the
            // text back unchanged proves they were escaped.
            linha["texto"] = "O'Neil \\ barra";
            Assert.Equal(1, cliente.Inserir("avulsa", linha));
            // NonQuery returns the number of affected rows.
            Assert.Equal(1, cliente.NonQuery("UPDATE avulsa SET id = 2"));
            DataTable lido = cliente.Query("SELECT id, texto FROM avulsa");
            Assert.Equal(2, Convert.ToInt32(lido.Rows[0]["id"]));
            Assert.Equal("O'Neil \\ barra", lido.Rows[0]["texto"]);
        }

        [Fact]
        public void RepositorioSalvaBuscaNavegaEExclui()
        {
            var cliente = NovoCliente();
            cliente.NonQuery("DROP TABLE IF EXISTS cliente_teste");
            cliente.NonQuery("CREATE TABLE cliente_teste (codigo INT PRIMARY KEY, nome_cliente VARCHAR(60), limite DECIMAL(12,2), cadastro DATETIME, ativo TINYINT(1))");
            var repositorio = new Repositorio<Cliente>(cliente);

            var ana = new Cliente { Nome = "Ana", Limite = 1500.75m, Cadastro = new DateTime(2020, 3, 4, 5, 6, 7), Ativo = true, Observacao = "x" };
            var bia = new Cliente { Nome = "Bia", Limite = 10m, Cadastro = new DateTime(2021, 1, 2), Ativo = false };
            var caio = new Cliente { Nome = "Caio", Limite = 0m, Cadastro = new DateTime(2022, 1, 2), Ativo = true };
            repositorio.Salvar(ana);
            repositorio.Salvar(bia);
            repositorio.Salvar(caio);
            // On an empty table the codes are assigned in save order, starting at 1.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { ana.Codigo, bia.Codigo, caio.Codigo });

            // Checks a two-place decimal, a DATETIME to the second and TINYINT(1) read back as
            // bool; an unknown code gives null.
            Cliente lido = repositorio.BuscarID(1);
            Assert.Equal("Ana", lido.Nome);
            Assert.Equal(1500.75m, lido.Limite);
            Assert.Equal(new DateTime(2020, 3, 4, 5, 6, 7), lido.Cadastro);
            Assert.True(lido.Ativo);
            Assert.Null(lido.Observacao);
            Assert.Null(repositorio.BuscarID(99));

            bia.Nome = "Beatriz";
            bia.Ativo = true;
            // Salvar on an object that already has a code updates it, since the count stays at
            // three.
            repositorio.Salvar(bia);
            Assert.Equal("Beatriz", repositorio.BuscarID(2).Nome);
            Assert.True(repositorio.BuscarID(2).Ativo);
            Assert.Equal(3, repositorio.BuscarTudo().Count);
            // Buscar takes a raw WHERE clause: 1500.75 is above 100 and code 3 matches, so two
            // rows come back in code order.
            Assert.Equal(new[] { "Ana", "Caio" }, repositorio.Buscar("limite > 100 OR codigo = 3").ConvertAll(c => c.Nome));

            // Navigation follows the code order, and Proximo or Anterior give null past either
            // end.
            Assert.Equal(1, repositorio.Primeiro().Codigo);
            Assert.Equal(2, repositorio.Proximo(ana).Codigo);
            Assert.Null(repositorio.Proximo(caio));
            Assert.Equal(2, repositorio.Anterior(caio).Codigo);
            Assert.Null(repositorio.Anterior(ana));
            Assert.Equal(3, repositorio.Ultimo().Codigo);

            repositorio.Excluir(bia);
            Assert.Null(repositorio.BuscarID(2));
            // With code 2 deleted, the next code after 1 is 3, so navigation follows values, not
            // positions.
            Assert.Equal(3, repositorio.Proximo(ana).Codigo);
        }
    }
}
