/*
 * Unit tests for the SQL builders in Ferramentas.Database: TipoValor's literal formatting,
 * ConstrutorSQL's SELECT, INSERT, UPDATE and DELETE text for each database kind, and Tabela's
 * mapping of model attributes, plus one repository run against MySQL. The constructor sets pt-BR,
 * so inputs use a comma as decimal separator and put the day first in dates, while the expected
 * SQL literals use a dot and put the year first. The last test reuses
 * ClienteMysqlTeste.NovoCliente and needs the same server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using Ferramentas.Database;
using Xunit;

namespace Testes.FerramentasDatabase
{
    /// <summary>
    /// Uses every mapping attribute: a table name, a column name, a non-auto-increment key and an
    /// ignored property.
    /// </summary>
    [Tabela("cadastro_pessoa")]
    public class Pessoa : Modelo
    {
        [Identidade(false)] public int Codigo { get; set; }
        [Coluna("Nome_Completo")] public string Nome { get; set; }
        public decimal Salario { get; set; }
        public DateTime Nascimento { get; set; }
        public bool Ativo { get; set; }
        [Ignorar] public string Rascunho { get; set; }
    }

    /// <summary>
    /// No attributes, so the table name and key column follow default naming.
    /// </summary>
    public class Produto : Modelo
    {
        public int ID { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>
    /// An auto-increment key and a float column, for the database test at the end.
    /// </summary>
    [Tabela("medida_teste")]
    public class Medida : Modelo
    {
        [Identidade(true)] public int Codigo { get; set; }
        public string Nome { get; set; }
        public float Valor { get; set; }
    }

    public class ConstrutorSQLTeste
    {
        public ConstrutorSQLTeste() { Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR"); }

        [Fact]
        public void TipoValorFormataCadaTipoPorBanco()
        {
            var mysql = new TipoValor(TipoDatabase.MySQL);
            var fox = new TipoValor(TipoDatabase.VisualFoxPRO);
            var firebird = new TipoValor(TipoDatabase.Firebird);
            Assert.Equal("42", mysql.Formatar("42", typeof(int)));
            // Unparsable numbers become 0 for integer types and 0.0 for decimals instead of
            // throwing.
            Assert.Equal("0", mysql.Formatar("x", typeof(short)));
            Assert.Equal("1.5", mysql.Formatar("1,5", typeof(decimal)));
            Assert.Equal("0.0", mysql.Formatar("abc", typeof(decimal)));
            // For MySQL, strings are trimmed, single quotes doubled and backslashes doubled;
            // FoxPro leaves the backslash as is.
            Assert.Equal("'D''Ávila \\\\ C:'", mysql.Formatar(" D'Ávila \\ C: ", typeof(string)));
            Assert.Equal("'a\\b'", fox.Formatar("a\\b", typeof(string)));
            // The input is read day first under pt-BR and written year first with dots; FoxPro
            // instead builds a DATETIME call from the parts.
            Assert.Equal("'2020.03.04 05:06:07'", mysql.Formatar("04/03/2020 05:06:07", typeof(DateTime)));
            Assert.Equal("DATETIME(2020,3,4,5,6,7)", fox.Formatar("04/03/2020 05:06:07", typeof(DateTime)));
            Assert.Equal("TIMESTAMP '2020.03.04 05:06:07'", firebird.DataHora("04/03/2020 05:06:07"));
            // Text that is not a date becomes FoxPro's empty date literal or, for the other kinds,
            // a fixed minimum timestamp.
            Assert.Equal("{  /  /  }", fox.DataHora("nada"));
            Assert.Equal("timestamp '1900.01.01 00:00:00'", firebird.DataHora("nada"));
            Assert.Equal("'1900.01.01 00:00:00'", mysql.DataHora("nada"));
            // Booleans become TRUE or FALSE for MySQL and 1 for SQL Server; FoxPro's Booleano
            // reads 't' and 'F' in either case.
            Assert.Equal("TRUE", mysql.Formatar("True", typeof(bool)));
            Assert.Equal("FALSE", mysql.Formatar("False", typeof(bool)));
            Assert.Equal("1", new TipoValor(TipoDatabase.SQLServer).Formatar("True", typeof(bool)));
            Assert.Equal("1.5", mysql.Formatar("1,5", typeof(float)));
            Assert.Equal(".T.", fox.Booleano("t"));
            Assert.Equal(".F.", fox.Booleano("F"));
        }

        /// <summary>
        /// Each row shows how one database kind limits rows: TOP n for FoxPro and SQL Server, FIRST
        /// n for Firebird, LIMIT n for MySQL and PostgreSQL. Estrutura fetches no rows, only the
        /// columns, and FoxPro does this with WHERE .F. instead.
        /// </summary>
        [Theory]
        [InlineData(TipoDatabase.VisualFoxPRO, "SELECT TOP 1 * FROM t WHERE id = 5 ORDER BY id", "SELECT TOP 1 * FROM t WHERE id < 5 ORDER BY id DESC", "SELECT * FROM t WHERE .F.", "SELECT TOP 2 * FROM t WHERE a ORDER BY id desc ")]
        [InlineData(TipoDatabase.Firebird, "SELECT FIRST 1 * FROM t WHERE id = 5 ORDER BY id", "SELECT FIRST 1 * FROM t WHERE id < 5 ORDER BY id DESC", "SELECT FIRST 0 * FROM t", "SELECT FIRST 2 * FROM t WHERE a ORDER BY id desc ")]
        [InlineData(TipoDatabase.MySQL, "SELECT * FROM t WHERE id = 5 ORDER BY id LIMIT 1", "SELECT * FROM t WHERE id < 5 ORDER BY id DESC LIMIT 1", "SELECT * FROM t LIMIT 0", "SELECT * FROM t WHERE a ORDER BY id desc LIMIT 2")]
        [InlineData(TipoDatabase.SQLServer, "SELECT TOP 1 * FROM t WHERE id = 5 ORDER BY id", "SELECT TOP 1 * FROM t WHERE id < 5  ORDER BY id DESC", "SELECT top 0 * FROM t", "SELECT TOP 2 * FROM t WHERE a ORDER BY id desc ")]
        [InlineData(TipoDatabase.PostgresSQL, "SELECT * FROM t WHERE id = 5 ORDER BY id LIMIT 1", "SELECT * FROM t WHERE id < 5 ORDER BY id DESC LIMIT 1", "SELECT * FROM t LIMIT 0", "SELECT * FROM t WHERE a ORDER BY id desc LIMIT 2")]
        public void SelectPorBanco(TipoDatabase banco, string igual, string menor, string estrutura, string topo)
        {
            var sql = new ConstrutorSQL(banco);
            Assert.Equal(igual, sql.MontarSELECT_Igual("t", "id", 5));
            // Menor sorts descending, so its single row is the nearest lower key.
            Assert.Equal(menor, sql.MontarSELECT_Menor("t", "id", 5));
            Assert.Equal(estrutura, sql.MontarSELECT_Estrutura("t"));
            // The arguments are table, condition, row count and order column.
            Assert.Equal(topo, sql.MontarSELECT_TopWhere("t", "a", 2, "id"));
        }

        [Fact]
        public void InsertUpdateDeleteEListasDeColunas()
        {
            var sql = new ConstrutorSQL(TipoDatabase.MySQL);
            var registro = new Dictionary<string, KeyValuePair<string, Type>>
            {
                { "nome", new KeyValuePair<string, Type>("Ana", typeof(string)) },
                { "idade", new KeyValuePair<string, Type>("30", typeof(int)) },
            };
            // Columns follow the dictionary's insertion order, and each value is formatted by the
            // Type stored with it.
            Assert.Equal("INSERT INTO p(nome,idade) VALUES ('Ana',30)", sql.MontarINSERT("p", registro));
            Assert.Equal("UPDATE p SET nome='Ana',idade=30 WHERE id=7", sql.MontarUPDATE("p", registro, "id", 7));
            Assert.Equal("DELETE FROM p WHERE id=7", sql.MontarDELETE("p", "id", 7));
            // The asterisk is replaced by the key column followed by the dictionary's keys.
            Assert.Equal("SELECT id,nome,idade FROM p", sql.SimplificarSELECT("SELECT * FROM p", "id",
                new Dictionary<string, string> { { "nome", "Nome" }, { "idade", "Idade" } }));

            var tabela = new DataTable("p");
            tabela.Columns.Add("ID", typeof(int));
            tabela.Columns.Add("Nome", typeof(string));
            tabela.Columns.Add("Ativo", typeof(bool));
            var linha = tabela.Rows.Add(1, "Ana", true);
            // With false the listed columns are left out, matched without regard to case, so 'id'
            // removes 'ID'; with true only they are kept.
            Assert.Equal("Nome,Ativo", sql.MontarColunas(linha, new List<string> { "id" }, false));
            Assert.Equal("'Ana',TRUE", sql.MontarValores(linha, new List<string> { "id" }, false));
            Assert.Equal("ID", sql.MontarColunas(linha, new List<string> { "id" }, true));
            // The third argument leaves out the Ativo column; the single-argument overload takes
            // the table name from the DataTable.
            Assert.Equal("INSERT INTO p(ID,Nome) VALUES (1,'Ana')", sql.MontarINSERT("p", linha, "ativo"));
            Assert.Equal("INSERT INTO p(ID,Nome,Ativo) VALUES (1,'Ana',TRUE)", sql.MontarINSERT(linha));
        }

        [Fact]
        public void TabelaMapeiaAtributosECapsLock()
        {
            // The true argument upper-cases the column names while property names keep their case;
            // the ignored property has no column, and the keys follow declaration order.
            var pessoa = new Tabela<Pessoa>(true);
            Assert.Equal("cadastro_pessoa", pessoa.Nome);
            Assert.Equal("CODIGO", pessoa.ColunaID);
            Assert.Equal("Codigo", pessoa.PropriedadeID);
            Assert.False(pessoa.AutoIncrementoID);
            Assert.Equal(new[] { "NOME_COMPLETO", "SALARIO", "NASCIMENTO", "ATIVO" }, pessoa.Colunas.Keys);
            Assert.Equal("Nome", pessoa.Colunas["NOME_COMPLETO"]);

            var produto = new Tabela<Produto>();
            // Without attributes the table name is the class name in lower case and the key column
            // is 'id'.
            Assert.Equal("produto", produto.Nome);
            Assert.Equal("id", produto.ColunaID);
            Assert.Equal(new[] { "descricao" }, produto.Colunas.Keys);
        }

        [Fact]
        public void RepositorioNoMariaDBComAutoIncrementoFloatENulos()
        {
            var cliente = Testes.ConexaoMysql.ClienteMysqlTeste.NovoCliente();
            cliente.NonQuery("DROP TABLE IF EXISTS medida_teste");
            cliente.NonQuery("CREATE TABLE medida_teste (codigo INT AUTO_INCREMENT PRIMARY KEY, nome VARCHAR(20), valor FLOAT)");
            var repositorio = new Repositorio<Medida>(cliente);
            // b saves a null Nome; deleting it does not free its code, so c gets 3 from the auto
            // increment.
            Medida a = new Medida { Nome = "a", Valor = 1.5f }, b = new Medida { Nome = null }, c = new Medida { Nome = "c" };
            repositorio.Salvar(a);
            repositorio.Salvar(b);
            repositorio.Excluir(b);
            repositorio.Salvar(c);
            Assert.Equal(3, c.Codigo);
            // 1.5 is exact in binary floating point, so the float reads back equal.
            Assert.Equal(1.5f, repositorio.BuscarID(1).Valor);
            cliente.NonQuery("UPDATE medida_teste SET nome = NULL");
            // A NULL column value comes back as a null string.
            Assert.Null(repositorio.BuscarID(3).Nome);

            // After a failing query or command the connection is expected to be closed again.
            Assert.ThrowsAny<Exception>(() => cliente.Query("SELECT * FROM nao_existe"));
            Assert.Equal(ConnectionState.Closed, cliente.IConexao.State);
            Assert.ThrowsAny<Exception>(() => cliente.NonQuery("DELETE FROM nao_existe"));
            Assert.Equal(ConnectionState.Closed, cliente.IConexao.State);
        }
    }
}
