/*
 * Declares one method taking an int and two strings and returning a string.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Peltedor {
    public interface IEsocial {
        String configurar(int nambiente, String carqxml, String ccaminho);
    }

}
