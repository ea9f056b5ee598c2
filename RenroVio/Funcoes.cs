/*
 * Builds a retNFSe response XML around a status, protocol and returned XML, files the processed
 * input XML and writes the response files under a base folder. resposta_xml drives the flow: it
 * names files with ExtrairNomeArq, picks a backup subfolder with AnoMesSalvo and moves the input
 * with Move. Moving the input happens before any response file is written, so a write failure
 * leaves the input already moved. Proxy separately builds a WebProxy that carries credentials only
 * when a user name is given.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace RenroVio
{
    public class Funcoes
    {
        #region RESPOSTA_XML
        /// <summary>
        /// ccaminho is the base folder under which retorno, temporario and backup are created.
        /// carqxml must end in ".xml", because its last four characters are cut to form the base
        /// name for every file written.
        /// </summary>
        public static void resposta_xml(int nambiente, string cStat, int nNota, string nProt, string ccaminho, string carqxml, string cmotivo, DateTime tpEmis, string clink, string cxmlretorno)
        {
            string conteudoXML;
            string cCamPro = ccaminho + "\\retorno";
            string cCamTemporario = ccaminho + "\\temporario";
            string cCamBackup = ccaminho + "\\backup";
            string cNomXML = ExtrairNomeArq(carqxml, ".xml");

            // The check is against exactly one space, so an empty string still passes and the
            // declaration strip runs on it.
            if (cxmlretorno != " ")
            {
                // Remove o texto <?xml version="1.0" encoding="UTF-8"?> do XML de retorno.
                string begin = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Only this exact declaration is removed, so the returned XML can be nested inside
                // xXml. Any other declaration form stays in the text.
                cxmlretorno = cxmlretorno.Replace(begin, "");
            }

            StringBuilder str = new StringBuilder();
            str.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            str.Append("<retNFSe>");
            str.AppendFormat("<tpAmb>{0}</tpAmb>", nambiente);
            str.AppendFormat("<cStat>{0}</cStat>", cStat);
            str.AppendFormat("<nProt>{0}</nProt>", nProt);
            str.AppendFormat("<nNota>{0}</nNota>", nNota);
            // tpEmis is written with DateTime's default ToString, so its format follows the
            // current culture.
            str.AppendFormat("<tpEmis>{0}</tpEmis>", tpEmis);
            // cmotivo and clink are escaped, while cxmlretorno is inserted as raw markup.
            str.AppendFormat("<xMotivo>{0}</xMotivo>", System.Security.SecurityElement.Escape(cmotivo));
            str.AppendFormat("<xLink>{0}</xLink>", System.Security.SecurityElement.Escape(clink));
            str.AppendFormat("<xXml>{0}</xXml>", cxmlretorno);
            str.Append("</retNFSe>");
            conteudoXML = str.ToString();//Indica o conteudo XML que deve ser gravado no arquivo.

            if (!System.IO.Directory.Exists(cCamPro))
            {
                System.IO.Directory.CreateDirectory(cCamPro);
            }

            if (!System.IO.Directory.Exists(cCamTemporario))
            {
                System.IO.Directory.CreateDirectory(cCamTemporario);
            }

            if (!System.IO.Directory.Exists(cCamBackup))
            {
                System.IO.Directory.CreateDirectory(cCamBackup);
            }

            // Backups are grouped by the emission month of tpEmis, not by the current date.
            cCamBackup = cCamBackup + "\\" + AnoMesSalvo(tpEmis);
            if (!System.IO.Directory.Exists(cCamBackup))
            {
                System.IO.Directory.CreateDirectory(cCamBackup);
            }

            // Only these four status codes file the input in the month backup folder. Every other
            // code parks it in temporario.
            if (cStat == "1" || cStat == "135" || cStat == "100" || cStat == "101")
            {
                Funcoes.Move(carqxml, cCamBackup + "\\" + cNomXML + ".xml");
            }
            else
            {
                Funcoes.Move(carqxml, cCamTemporario + "\\" + cNomXML + ".xml"); //Move o arquivo XML original para a pasta temporario no XML
            }

            //Cria o arquivo XML de Gabarito de NFSe, join de caminho e nome para facilitar
            System.IO.StreamWriter file = null;
            try
            {
                //Grava XML de resposta
                file = System.IO.File.CreateText(cCamPro + "\\" + cNomXML + "-ret.xml");
                file.Write(conteudoXML);
                file.Close();

                //Grava nfse assinada no XML de Processadas
                if (cxmlretorno != " " || cStat == "1")
                {
                    file = System.IO.File.CreateText(cCamBackup + "\\" + cNomXML + "-pro-rec.xml");
                    file.Write(cxmlretorno);
                    file.Close();
                }
            }
            catch (System.IO.IOException e)
            {
                throw (e);
            }
            catch (Exception e)
            {
                throw (e);
            }
            finally
            {
                // If Write throws, the writer opened last is still closed here.
                if (file != null)
                {
                    file.Close();
                }
            }
        }
        #endregion
        #region MISC
        public static string ExtrairNomeArq(string pPastaArq, string pFinalArq)
        {
            FileInfo arqInfo = new FileInfo(pPastaArq); // Relative path
            string nomArq = arqInfo.Name;
            // The suffix length is cut off without checking that the name ends with it. For
            // "nota1.xml" with ".xml" the result is "nota1". A name shorter than the suffix makes
            // Substring throw.
            nomArq = nomArq.Substring(0, nomArq.Length - pFinalArq.Length);    //Remove o .xml do nome do arquivo
            return nomArq;
        }
        public static void Move(string arquivoOrigem, string arquivoDestino)
        {
            try
            {
                // An existing destination is deleted first, so Copy cannot fail on it. If Copy
                // then fails, the destination is gone and the source remains.
                if (System.IO.File.Exists(arquivoDestino))
                {
                    System.IO.File.Delete(arquivoDestino);
                }
                System.IO.File.Copy(arquivoOrigem, arquivoDestino);
                System.IO.File.Delete(arquivoOrigem);
            }
            catch (Exception e)
            {
                throw (e);
            }
        } //public static void Move

        public static void DeletarArquivo(string arquivo)
        {
            try
            {
                if (System.IO.File.Exists(arquivo))
                {
                    System.IO.File.Delete(arquivo);
                }
            }
            catch (Exception e)
            {
                throw (e);
            }
        } //public static void DeletarArquivo

        public class Proxy
        {
            public static System.Net.WebProxy DefinirProxy(string servidor, string usuario, string senha, int porta)
            {
                System.Net.NetworkCredential nc;
                System.Net.WebProxy wp;

                nc = new System.Net.NetworkCredential(usuario, senha);

                wp = new System.Net.WebProxy(servidor, porta);

                // Credentials are attached only when usuario is non-blank after trimming. A null
                // usuario throws at Trim.
                if (!String.IsNullOrEmpty(usuario.Trim()) && (usuario.Trim().Length > 0))
                {
                    wp.Credentials = nc; // Credentials to the proxy server must be given here
                }
                return wp;
            }
        }//public class Proxy
        #endregion

        public static string AnoMesSalvo(DateTime emissao)
        {
            int cDia = emissao.Day;
            int cMes = emissao.Month;
            int cAno = emissao.Year;

            string cAnoMesSalvo;
            cAnoMesSalvo = "AM";
            // Fills the "AM" template with a four-digit year followed by a two-digit month. For
            // example, year 5 and month 3 give "000503". cDia is read but not used.
            cAnoMesSalvo = cAnoMesSalvo.Replace("M", cMes.ToString("00"));
            cAnoMesSalvo = cAnoMesSalvo.Replace("A", cAno.ToString("0000"));
            return cAnoMesSalvo;
        }
    }
}
