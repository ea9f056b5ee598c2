/*
 * Example that exercises Repositorio over a MySQL connection built from the arguments, with port
 * 3306 unless a fifth one is given. It makes sure the contato_exemplo table exists and is empty,
 * then saves two contacts and walks them with Primeiro and Proximo. It prints the one before the
 * last, updates and re-reads one contact, deletes the other and prints how many remain.
 */
using System;
using ConexaoMysql;
using Ferramentas.Database;

namespace Exemplos
{
    /// <summary>
    /// The table name must match the CREATE TABLE in Executar, whose codigo, nome and email columns
    /// are these properties' names in lower case.
    /// </summary>
    [Tabela("contato_exemplo")]
    public class Contato : Modelo
    {
        [Identidade(false)] public int Codigo { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
    }

    /// <summary>Ferramentas.Database e ConexaoMysql: mysql &lt;usuario&gt; &lt;senha&gt; &lt;banco&gt; &lt;host&gt; [porta]</summary>
    public static class ExemploMysql
    {
        public static int Executar(string[] a)
        {
            var cliente = new ClienteMysql(a[0], a[1], a[2], a[3], a.Length > 4 ? a[4] : "3306");
            Console.WriteLine("Conexão: " + cliente.TestarConexao());
            cliente.NonQuery("CREATE TABLE IF NOT EXISTS contato_exemplo (codigo INT PRIMARY KEY, nome VARCHAR(60), email VARCHAR(80))");
            // The table survives between runs, so emptying it makes each run start from no rows.
            cliente.NonQuery("DELETE FROM contato_exemplo");

            var repositorio = new Repositorio<Contato>(cliente);
            var ana = new Contato { Nome = "Ana", Email = "ana@exemplo.com.br" };
            var bruno = new Contato { Nome = "Bruno", Email = "bruno@exemplo.com.br" };
            repositorio.Salvar(ana);
            repositorio.Salvar(bruno);

            // The walk stops when Proximo returns null after the last row.
            for (var c = repositorio.Primeiro(); c != null; c = repositorio.Proximo(c))
                Console.WriteLine("{0} {1} {2}", c.Codigo, c.Nome, c.Email);
            Console.WriteLine("Anterior ao último: " + repositorio.Anterior(repositorio.Ultimo()).Nome);

            ana.Email = "ana.silva@exemplo.com.br";
            repositorio.Salvar(ana);
            Console.WriteLine("Atualizado: " + repositorio.BuscarID(ana.Codigo).Email);
            repositorio.Excluir(bruno);
            Console.WriteLine("Restam: " + repositorio.BuscarTudo().Count);
            return 0;
        }
    }
}
