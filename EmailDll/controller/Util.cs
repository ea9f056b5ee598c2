using System.Text.RegularExpressions;

namespace EmailDll.controller
{
    public class Util
    {
        /// <summary>
        /// Diz se o texto é um único endereço de e-mail válido (usuario@dominio.tld); espaços em volta são
        /// aceitos, porque a lista de destinatários vem separada por ";" e muitas vezes com espaço depois dele.
        /// </summary>
        public static bool ValidaEnderecoEmail(string email)
        {
            if (email == null)
                return false;

            return Regex.IsMatch(email.Trim(), @"^[A-Za-z0-9_%+-]+(\.[A-Za-z0-9_%+-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}$");
        }
    }
}
