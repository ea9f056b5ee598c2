/*
 * Entry point that picks an example by the first argument, hands it the remaining arguments and
 * returns its result as the exit code. With no argument or an unknown name, it prints the usage
 * line with the registered names and returns 1.
 */
using System;
using System.Collections.Generic;

namespace Exemplos
{
    /// <summary>Roda o exemplo de uma biblioteca: mono Exemplos.exe &lt;parte&gt; &lt;argumentos&gt;.</summary>
    public static class Programa
    {
        /// <summary>
        /// The keys are the accepted example names and also build the usage line, so a new example
        /// needs only an entry here.
        /// </summary>
        static readonly Dictionary<string, Func<string[], int>> exemplos = new Dictionary<string, Func<string[], int>>
        {
            { "mysql", ExemploMysql.Executar },
            { "certificado", ExemploCertificado.Executar },
            { "email", ExemploEmail.Executar },
            { "nfse", ExemploNfse.Executar },
            { "esocial", ExemploEsocial.Executar },
        };

        public static int Main(string[] args)
        {
            Func<string[], int> exemplo;
            if (args.Length == 0 || !exemplos.TryGetValue(args[0], out exemplo))
            {
                Console.WriteLine("uso: Exemplos.exe <" + string.Join("|", exemplos.Keys) + "> <argumentos>");
                return 1;
            }
            var resto = new string[args.Length - 1];
            Array.Copy(args, 1, resto, 0, resto.Length);
            return exemplo(resto);
        }
    }
}
