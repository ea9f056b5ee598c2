using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Peltedor;

namespace Exemplos
{
    /// <summary>
    /// Peltedor: esocial &lt;método do Dll_esocial&gt; [argumentos]
    /// Faz o que o sistema hospedeiro faz: chama o método de nome dado com os argumentos (os opcionais
    /// que faltam ficam no padrão; nambiente é número), tendo antes criado em ccaminho as pastas
    /// esocial\envio, retorno e temporario que o código espera, e mostra o que o método devolve.
    /// </summary>
    public static class ExemploEsocial
    {
        public static int Executar(string[] a)
        {
            int n = a.Length - 1;
            MethodInfo metodo = typeof(Dll_esocial).GetMethods().FirstOrDefault(m => m.Name == a[0]
                && m.GetParameters().Length >= n && m.GetParameters().Count(p => !p.IsOptional) <= n);
            if (metodo == null) { Console.WriteLine("Dll_esocial não tem " + a[0] + " com " + n + " argumentos"); return 1; }
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            for (int i = 0; i < parametros.Length; i++)
            {
                valores[i] = i < n ? Convert.ChangeType(a[i + 1], parametros[i].ParameterType) : parametros[i].DefaultValue;
                if (parametros[i].Name == "ccaminho")
                    foreach (string pasta in new[] { "envio", "retorno", "temporario" }) Directory.CreateDirectory(Path.Combine(a[i + 1], "esocial", pasta));
            }
            Console.WriteLine(metodo.Invoke(new Dll_esocial(), valores));
            return 0;
        }
    }
}
