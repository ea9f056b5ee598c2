using System;
using System.IO;

namespace Peltedor
{
    /// <summary>
    /// As funções do RenroVio, mais a forma de resposta_xml que o eSocial e a EFD-Reinf usam.
    /// </summary>
    public class Funcoes : RenroVio.Funcoes
    {
        /// <summary>
        /// Move carqxml, com o mesmo nome, para ccaminho\backup\yyyyMM quando cStat é sucesso (201 no eSocial,
        /// 0 na EFD-Reinf) e para ccaminho\temporario nos outros casos; guarda o XML de retorno em
        /// backup\yyyyMM\&lt;nome&gt;-pro-rec.xml, como o RenroVio.Funcoes.resposta_xml.
        /// </summary>
        public static void resposta_xml(string cStat, string ccaminho, string carqxml, DateTime data, string cxmlretorno)
        {
            string cCamRetorno = ccaminho + "\\temporario";
            string cCamBackup = ccaminho + "\\backup\\" + AnoMesSalvo(data);
            string cNomXML = ExtrairNomeArq(carqxml, ".xml");

            Directory.CreateDirectory(cCamRetorno);
            Directory.CreateDirectory(cCamBackup);

            if (cStat == "201" || cStat == "0")
                Move(carqxml, cCamBackup + "\\" + cNomXML + ".xml");
            else
                Move(carqxml, cCamRetorno + "\\" + cNomXML + ".xml");

            File.WriteAllText(cCamBackup + "\\" + cNomXML + "-pro-rec.xml", cxmlretorno.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
        }
    }
}
