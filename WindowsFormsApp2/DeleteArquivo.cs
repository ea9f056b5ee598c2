/*
 * Empties the arquivos folder by deleting each file and each subfolder recursively, leaving the
 * folder itself; it throws if the folder is missing or a file cannot be deleted.
 */
using WindowsFormsApp2.Controller;
using System.IO;

namespace WindowsFormsApp2
{
    class DeleteArquivo
    {
        public static void Deletar()
        {
            DirectoryInfo gDirInfo = new DirectoryInfo(@"C:\VELTAREX\unique\ECAC\arquivos\");

            foreach (System.IO.FileInfo fi in gDirInfo.GetFiles())
            {
                fi.Delete();
            }
            foreach (System.IO.DirectoryInfo di in gDirInfo.GetDirectories())
            {
                di.Delete(true);
            }
        }
    }
}
