/*
 * Works out which eSocial or EFD Reinf event an XML file holds, then checks the file against that
 * event's XSD schema. The constructor does the identification. TipoArquivoXML reads the file's
 * elements and looks each name up in the static SchemaXML.InfSchemas table, so CriarListaIDXML or
 * CriarListaIDXMLReinf must fill that table before a ValidarXML is built, or every lookup fails
 * with code 102. ValidarArqXML then checks the type code against SchemaXML.MaxID and calls
 * Validar. Validar loads the schema from Propriedade.PastaSchemas and reads the whole file through
 * a validating reader. Messages from the validation handler and from read failures collect in
 * cErro and end up in Retorno and RetornoString.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.IO;

namespace Peltedor.Services
{
    /// <summary>
    /// Validar XML contra o arquivo xsd (schema)
    /// </summary>
    public class ValidarXML
    {
        /// <summary>
        /// 0 = ok
        /// </summary>
        public int Retorno { get; private set; }

        /// <summary>
        /// Informações do erro ocorrido
        /// </summary>
        public string RetornoString { get; private set; }


        /// <summary>
        /// Buffer shared by Validar and reader_ValidationEventHandler. The handler adds one line
        /// per schema error, and Validar turns a non-empty buffer into Retorno 1. Validar resets it
        /// before each read, so messages from an earlier call on the same instance do not carry
        /// over.
        /// </summary>
        private string cErro;                                               //Erros ocorridos após a validação
        /// <summary>
        /// Set once, by the constructor. ValidarArqXML reads its type code, and Validar reads its
        /// schema name and namespace. A path passed to ValidarArqXML or Validar is checked with the
        /// schema chosen here, even when that path differs from the one given to the constructor.
        /// </summary>
        public TipoArquivoXML TipoArqXml = null;
        /// <summary>
        /// Evaluated once, when the instance is created. It ends with a backslash, so Validar can
        /// append the schema file name directly.
        /// </summary>
        private string PastaSchema = Propriedade.PastaSchemas;

        /// <summary>
        /// Construtor da propriedade de validação
        /// </summary>
        /// <param name="arquivoXML"></param>
        public ValidarXML(String arquivoXML, String tag_assina)
        {
            // Identification runs at once against the table as it stands now. Reloading SchemaXML
            // later does not change the result stored here.
            TipoArqXml = new TipoArquivoXML(arquivoXML, tag_assina);
        }

        /// <summary>
        /// Classe para identificar o tipo do arquivo XML que o componente está lidando
        /// </summary>
        public class TipoArquivoXML
        {
            /// <summary>
            /// Código do tipo do arquivo XML (ID da lista de schemas) ou código de erro
            /// </summary>
            public Int32 nRetornoTipoArq { get; private set; }

            /// <summary>
            /// Descrição do código da propriedade RetornoTipoArq
            /// </summary>
            public String cRetornoTipoArq { get; private set; }

            /// <summary>
            /// Name of the element to sign, copied from the matched table entry. It stays empty
            /// when the file is not identified.
            /// </summary>
            public String TagAssinatura { get; private set; }

            /// <summary>
            /// Name of the identifying attribute on the signed element. It is "Id" for every event
            /// entry and empty for the Reinf lot entry.
            /// </summary>
            public String TagAtributoId { get; private set; }

            public String TagLoteAssinatura { get; private set; }

            public String TagLoteAtributoId { get; private set; }

            /// <summary>
            /// XSD file name only, with no folder. Validar puts PastaSchemas in front of it. It
            /// stays empty when identification fails.
            /// </summary>
            public String cArquivoSchema { get; private set; }

            /// <summary>
            /// It is empty for every entry in both lists, so Validar falls back to
            /// Propriedade.nsURI.
            /// </summary>
            public String TargetNameSpace { get; private set; }

            /// <summary>
            /// Identification runs inside the constructor. When it returns, nRetornoTipoArq is
            /// never 0: it holds either a table ID of 1 or more, or one of the error codes 100 to
            /// 103.
            /// </summary>
            public TipoArquivoXML(String rotaArqXML, String tag_assina)
            {
                // Runs the identification. A missing, unreadable or unmatched file gives an error
                // code and message instead of an exception.
                DefinirTipoArq(rotaArqXML, tag_assina);
            }

            /// <summary>
            /// Descobrir qual é o tipo do arquivo XML que o componente foi configurado
            /// </summary>
            /// <param name="cRotaArqXML">Nome/caminho do arquivo para ser descoberto o tipo</param>
            private void DefinirTipoArq(String cRotaArqXML, String tag_assina)
            {
                // Every output is reset first, so a failed lookup leaves empty strings instead of
                // null. Code 0 means "not identified yet" and is checked at the end of the method.
                this.nRetornoTipoArq = 0;
                this.cRetornoTipoArq = String.Empty;
                this.cArquivoSchema = String.Empty;
                this.TagAssinatura = String.Empty;
                this.TagAtributoId = String.Empty;
                this.TagLoteAssinatura = String.Empty;
                this.TagLoteAtributoId = String.Empty;
                this.TargetNameSpace = String.Empty;
                // This outer handler covers failures outside the inner try, such as one raised
                // while closing the reader in the inner finally, and reports them as code 103.
                try
                {
                    // A missing file gets code 100 without opening any reader.
                    if (File.Exists(cRotaArqXML))
                    {
                        XmlTextReader reader = null;
                        try
                        {
                            // XmlTextReader reads forward only, node by node, so the scan can stop
                            // at the first matching element without loading the rest of the file.
                            reader = new XmlTextReader(cRotaArqXML);
                            // With no resolver, the reader does not fetch external resources such
                            // as a referenced DTD or external entities while the file is scanned.
                            reader.XmlResolver = null;
                            // Holds only the latest lookup failure. It is thrown only if no
                            // element matched, so a miss on the root followed by a hit on a child
                            // element is not an error.
                            Exception erroIdentificacao = null;
                            // The loop ends at the first element whose name is in the table. If
                            // nothing matches, it reads to the end of the file.
                            while (reader.Read())
                            {
                                // The first element read is the root. If its name has no table
                                // entry, the scan goes on to the deeper elements.
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Stays null when the lookup throws. The continue below skips
                                    // the copy, so a null entry is never dereferenced.
                                    InfSchema infschema = null;
                                    try
                                    {
                                        // Name is the qualified name, prefix included, so a
                                        // prefixed element such as x:evtRemun produces a key that
                                        // does not match the table.
                                        string padrasch = reader.Name;
                                        // The lookup key joins the element name, a dash and
                                        // tag_assina, so the root evtRemun with tag_assina
                                        // "eSocial" looks up "eSocial-evtRemun". The prefix must
                                        // match whichever list was loaded last. A name not in the
                                        // table makes the indexer throw; the catch below keeps the
                                        // message and goes on to the next element.
                                        infschema = SchemaXML.InfSchemas[padrasch + "-" + tag_assina];                                        
                                    }
                                    catch (Exception e)
                                    {
                                        // The original exception text is appended. If no element
                                        // is found, this message becomes cRetornoTipoArq with code
                                        // 102 through the catch that follows.
                                        erroIdentificacao = new Exception("Não foi possível identificar o tipo do XML para ser validado, ou seja, o sistema não sabe se é um XML de Lote, consulta, etc. Por favor verifique se não existe algum erro de estrutura do XML que impede sua identificação. " + e.ToString());
                                        // Goes on to the next node, so child elements still get a
                                        // chance to match.
                                        continue;
                                    }

                                    // All of the matched entry's fields are copied over the
                                    // defaults set at the top of the method.
                                    this.nRetornoTipoArq = infschema.ID;
                                    this.cRetornoTipoArq = infschema.Descricao;
                                    this.cArquivoSchema = infschema.ArquivoXSD;
                                    // The copy is made as is. Neither table list sets
                                    // TagLoteAssinatura or TagLoteAtributoId, so after a match
                                    // those two become null instead of empty.
                                    this.TagAssinatura = infschema.TagAssinatura;
                                    this.TagAtributoId = infschema.TagAtributoId;
                                    this.TagLoteAssinatura = infschema.TagLoteAssinatura;
                                    this.TagLoteAtributoId = infschema.TagLoteAtributoId;
                                    this.TargetNameSpace = infschema.TargetNameSpace;

                                    // Each ID is the table count plus one at insertion, so every
                                    // ID is at least 1. The first successful lookup therefore
                                    // always ends the scan here.
                                    if (nRetornoTipoArq != 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            // The saved lookup failure goes to the catch below and becomes code
                            // 102. If no element failed a lookup either, the code stays 0 and
                            // turns into 101 at the end.
                            if (nRetornoTipoArq == 0 && erroIdentificacao != null)
                                throw erroIdentificacao;
                        }
                        catch (Exception e)
                        {
                            // Any failure while reading or identifying lands here, including a
                            // malformed XML or a file with no element in the table.
                            nRetornoTipoArq = 102;                                  // Erro: ocorreu durante operação de leitura do XML
                            // For an identification failure, this message is the wrapped text
                            // built above, which contains the full text of the lookup exception.
                            cRetornoTipoArq = e.Message;
                        }
                        finally
                        {
                            // The reader is null if its constructor threw. Close is skipped when
                            // the reader has already closed itself.
                            if ((reader != null))
                            {
                                if (reader.ReadState != ReadState.Closed)
                                {
                                    reader.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Missing file: code 100, and no reading is tried.
                        nRetornoTipoArq = 100;                                      // Erro: Arquivo XML não existe
                        cRetornoTipoArq = "Arquivo XML não foi encontrado";
                    }
                }
                catch (Exception e)
                {
                    // Code 103 covers any failure not handled by the inner try.
                    nRetornoTipoArq = 103;                                      // Erro Desconhecido
                    cRetornoTipoArq = e.Message;
                }

                // Catch-all: a code still 0 here becomes 101, so a caller never sees 0 as the
                // result of identification.
                if (nRetornoTipoArq == 0)                                       // XML não tem como identificar seu tipo pela tag principal dele
                {
                    nRetornoTipoArq = 101;
                    cRetornoTipoArq = "Não foi possível identificar o arquivo XML";
                }
            }
        }

        /// <summary>
        /// One row of the schema table, keyed in SchemaXML.InfSchemas by a list prefix, a dash and
        /// Tag, such as "Reinf-evtServTom".
        /// </summary>
        public class InfSchema
        {
            /// <summary>
            /// TAG do XML
            /// </summary>
            public string Tag { get; set; }

            /// <summary>
            /// ID do xsd na lista de schemas
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            /// Descrição do XSD, Ex: S1000 - Empregador
            /// </summary>
            public string Descricao { get; set; }

            /// <summary>
            /// File name looked up in the schemas folder. Two Reinf entries share evtTotal.xsd.
            /// </summary>
            public string ArquivoXSD { get; set; }

            /// <summary>
            /// Equals Tag for every event entry in both lists. It is empty for the Reinf lot entry.
            /// </summary>
            public string TagAssinatura { get; set; }

            public string TagAtributoId { get; set; }

            /// <summary>
            /// Neither list sets this property or TagLoteAtributoId, so both keep their default of
            /// null.
            /// </summary>
            public string TagLoteAssinatura { get; set; }

            public string TagLoteAtributoId { get; set; }

            /// <summary>
            /// Left empty in every entry. Validar then uses Propriedade.nsURI.
            /// </summary>
            public string TargetNameSpace { get; set; }
        }

        /// <summary>
        /// Process-wide table of known event types. It holds only one list at a time, eSocial or
        /// Reinf, whichever loader ran last.
        /// </summary>
        public class SchemaXML
        {
            /// <summary>
            /// Static, so every ValidarXML instance shares it. Loading one list removes the other,
            /// and after the switch any file tagged for the other list fails identification with
            /// code 102.
            /// </summary>
            public static Dictionary<string, InfSchema> InfSchemas = new Dictionary<string, InfSchema>();
            /// <summary>
            /// Upper bound for ValidarArqXML's range check. It is set to the entry count after
            /// loading, which equals the highest ID because IDs run from 1 to the count.
            /// </summary>
            public static int MaxID { get; set; }

            /// <summary>
            /// Carregar a lista com as informações dos tipos de XML do eSocial 
            /// para poder definir qual é o tipo do XML que o componente está trabalhando
            /// </summary>
            public static void CriarListaIDXML()
            {
                // Clearing first restarts IDs at 1. It also lets the method run again:
                // Dictionary.Add throws on a key that is already present.
                InfSchemas.Clear();
                // Count + 1 is evaluated before Add runs, so this entry gets ID 1, the next gets
                // 2, and so on. Reordering these lines changes the IDs.
                InfSchemas.Add("eSocial-evtInfoEmpregador", new InfSchema { Tag = "evtInfoEmpregador", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInfoEmpregador.xsd", Descricao = "S1000 - Empregador", TagAssinatura = "evtInfoEmpregador", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabEstab", new InfSchema { Tag = "evtTabEstab", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabEstab.xsd", Descricao = "S1005 - Tabela de Estabelecimento", TagAssinatura = "evtTabEstab", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabRubrica", new InfSchema { Tag = "evtTabRubrica", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabRubrica.xsd", Descricao = "S1010 - Rubrica", TagAssinatura = "evtTabRubrica", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabLotacao", new InfSchema { Tag = "evtTabLotacao", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabLotacao.xsd", Descricao = "S1020 - Tabela de Lotacao Tributarias", TagAssinatura = "evtTabLotacao", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabCargo", new InfSchema { Tag = "evtTabCargo", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabCargo.xsd", Descricao = "S1030 - Tabela de Cargos", TagAssinatura = "evtTabCargo", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabCarreira", new InfSchema { Tag = "evtTabCarreira", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabCarreira.xsd", Descricao = "S1035 - Tabela de Carreiras Publicas", TagAssinatura = "evtTabCarreira", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabFuncao", new InfSchema { Tag = "evtTabFuncao", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabFuncao.xsd", Descricao = "S1040 - Tabela de Função", TagAssinatura = "evtTabFuncao", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabHorTur", new InfSchema { Tag = "evtTabHorTur", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabHorTur.xsd", Descricao = "S1050 - Tabela de horarios", TagAssinatura = "evtTabHorTur", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabAmbiente", new InfSchema { Tag = "evtTabAmbiente", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabAmbiente.xsd", Descricao = "S1060 - Tabela de Ambientes de Trabalho ", TagAssinatura = "evtTabAmbiente", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabProcesso", new InfSchema { Tag = "evtTabProcesso", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabProcesso.xsd", Descricao = "S1070 - Tabela de Processos Administrativos/Judiciais  ", TagAssinatura = "evtTabProcesso", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTabOperPort", new InfSchema { Tag = "evtTabOperPort", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabOperPort.xsd", Descricao = "S1080 - Tabela de Operadores Portuários ", TagAssinatura = "evtTabOperPort", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // The key "eSocial-evtRemun" is the one built from the root evtRemun with
                // tag_assina "eSocial". It resolves to evtRemun.xsd.
                InfSchemas.Add("eSocial-evtRemun", new InfSchema { Tag = "evtRemun", ID = InfSchemas.Count + 1, ArquivoXSD = "evtRemun.xsd", Descricao = "S1200 - Remuneração de trabalhador vinculado ao Regime Geral de Previd Social", TagAssinatura = "evtRemun", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtRmnRPPS", new InfSchema { Tag = "evtRmnRPPS", ID = InfSchemas.Count + 1, ArquivoXSD = "evtRmnRPPS.xsd", Descricao = "S1202 - Remuneração de servidor vinculado a Regime Próprio de Previd Social", TagAssinatura = "evtRmnRPPS", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtBenPrRP", new InfSchema { Tag = "evtBenPrRP", ID = InfSchemas.Count + 1, ArquivoXSD = "evtBenPrRP.xsd", Descricao = "S1207 - Benefícios previdenciários - RPPS", TagAssinatura = "evtBenPrRP", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtPgtos", new InfSchema { Tag = "evtPgtos", ID = InfSchemas.Count + 1, ArquivoXSD = "evtPgtos.xsd", Descricao = "S1210 - Pagamentos de Rendimentos do Trabalho", TagAssinatura = "evtPgtos", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAqProd", new InfSchema { Tag = "evtAqProd", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAqProd.xsd", Descricao = "S1250 - Aquisição de Produção Rural ", TagAssinatura = "evtAqProd", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtComProd", new InfSchema { Tag = "evtComProd", ID = InfSchemas.Count + 1, ArquivoXSD = "evtComProd.xsd", Descricao = "S1260 - Comercialização da Produção Rural Pessoa Física", TagAssinatura = "evtComProd", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtContratAvNP", new InfSchema { Tag = "evtContratAvNP", ID = InfSchemas.Count + 1, ArquivoXSD = "evtContratAvNP.xsd", Descricao = "S1270 - Contratação de Trabalhadores Avulsos Não Portuários", TagAssinatura = "evtContratAvNP", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtInfoComplPer", new InfSchema { Tag = "evtInfoComplPer", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInfoComplPer.xsd", Descricao = "S1280 - Informações Complementares aos Eventos Periódicos", TagAssinatura = "evtInfoComplPer", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTotConting", new InfSchema { Tag = "evtTotConting", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTotConting.xsd", Descricao = "S1295 - Solicitação de Totalização para Pagamento em Contingência", TagAssinatura = "evtTotConting", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtReabreEvPer", new InfSchema { Tag = "evtReabreEvPer", ID = InfSchemas.Count + 1, ArquivoXSD = "evtReabreEvPer.xsd", Descricao = "S1298 - Reabertura dos Eventos Periódicos", TagAssinatura = "evtReabreEvPer", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtFechaEvPer", new InfSchema { Tag = "evtFechaEvPer", ID = InfSchemas.Count + 1, ArquivoXSD = "evtFechaEvPer.xsd", Descricao = "S1299 - Fechamento dos Eventos Periódicos", TagAssinatura = "evtFechaEvPer", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtContrSindPatr", new InfSchema { Tag = "evtContrSindPatr", ID = InfSchemas.Count + 1, ArquivoXSD = "evtContrSindPatr.xsd", Descricao = "S1300 - Contribuição Sindical Patronal", TagAssinatura = "evtContrSindPatr", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAdmPrelim", new InfSchema { Tag = "evtAdmPrelim", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAdmPrelim.xsd", Descricao = "S2190 - Admissão de Trabalhador - Registro Preliminar ", TagAssinatura = "evtAdmPrelim", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAdmissao", new InfSchema { Tag = "evtAdmissao", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAdmissao.xsd", Descricao = "S2200 - Cadastramento Inicial do Vínculo e Admissão/Ingresso de Trabalhador", TagAssinatura = "evtAdmissao", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAltCadastral", new InfSchema { Tag = "evtAltCadastral", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAltCadastral.xsd", Descricao = "S2205 - Alteração de Dados Cadastrais do Trabalhador", TagAssinatura = "evtAltCadastral", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAltContratual", new InfSchema { Tag = "evtAltContratual", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAltContratual.xsd", Descricao = "S2206 - Alteração de Contrato de Trabalho", TagAssinatura = "evtAltContratual", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtCAT", new InfSchema { Tag = "evtCAT", ID = InfSchemas.Count + 1, ArquivoXSD = "evtCAT.xsd", Descricao = "S2210 - Comunicação de Acidente de Trabalho", TagAssinatura = "evtCAT", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtMonit", new InfSchema { Tag = "evtMonit", ID = InfSchemas.Count + 1, ArquivoXSD = "evtMonit.xsd", Descricao = "S2220 - Monitoramento da Saúde do Trabalhador", TagAssinatura = "evtMonit", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAfastTemp", new InfSchema { Tag = "evtAfastTemp", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAfastTemp.xsd", Descricao = "S2230 - Afastamento Temporário", TagAssinatura = "evtAfastTemp", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtExpRisco", new InfSchema { Tag = "evtExpRisco", ID = InfSchemas.Count + 1, ArquivoXSD = "evtExpRisco.xsd", Descricao = "S2240 - Condições Ambientais do Trabalho - Fatores de Risco", TagAssinatura = "evtExpRisco", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtInsApo", new InfSchema { Tag = "evtInsApo", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInsApo.xsd", Descricao = "S2241 - Insalubridade, Periculosidade e Aposentadoria Especial", TagAssinatura = "evtInsApo", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtAvPrevio", new InfSchema { Tag = "evtAvPrevio", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAvPrevio.xsd", Descricao = "S2250 - Aviso Prévio ", TagAssinatura = "evtAvPrevio", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtConvInterm", new InfSchema { Tag = "evtConvInterm", ID = InfSchemas.Count + 1, ArquivoXSD = "evtConvInterm.xsd", Descricao = "S2260 - Convocação para Trabalho Intermitente", TagAssinatura = "evtConvInterm", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtReintegr", new InfSchema { Tag = "evtReintegr", ID = InfSchemas.Count + 1, ArquivoXSD = "evtReintegr.xsd", Descricao = "S2298 -  Reintegração", TagAssinatura = "evtReintegr", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtDeslig", new InfSchema { Tag = "evtDeslig", ID = InfSchemas.Count + 1, ArquivoXSD = "evtDeslig.xsd", Descricao = "S2299 -  Desligamento", TagAssinatura = "evtDeslig", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTSVInicio", new InfSchema { Tag = "evtTSVInicio", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTSVInicio.xsd", Descricao = "S2300 - Trabalhador Sem Vínculo de Emprego/Estatutário - Início ", TagAssinatura = "evtTSVInicio", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTSVAltContr", new InfSchema { Tag = "evtTSVAltContr", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTSVAltContr.xsd", Descricao = "S2306 - Trabalhador Sem Vínculo de Emprego/Estatutário - Alteração Contratual", TagAssinatura = "evtTSVAltContr", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtTSVTermino", new InfSchema { Tag = "evtTSVTermino", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTSVTermino.xsd", Descricao = "S2399 - Trabalhador Sem Vínculo de Emprego/Estatutário - Término", TagAssinatura = "evtTSVTermino", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtCdBenPrRP", new InfSchema { Tag = "evtCdBenPrRP", ID = InfSchemas.Count + 1, ArquivoXSD = "evtCdBenPrRP.xsd", Descricao = "S2400 - Cadastro de Benefícios Previdenciários - RPPS", TagAssinatura = "evtCdBenPrRP", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // Exclusion event. The name evtExclusao also appears in the Reinf list, so only
                // the prefix tells the two apart.
                InfSchemas.Add("eSocial-evtExclusao", new InfSchema { Tag = "evtExclusao", ID = InfSchemas.Count + 1, ArquivoXSD = "evtExclusao.xsd", Descricao = "S3000 - Exclusão de eventos", TagAssinatura = "evtExclusao", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtBasesTrab", new InfSchema { Tag = "evtBasesTrab", ID = InfSchemas.Count + 1, ArquivoXSD = "evtBasesTrab.xsd", Descricao = "S5001 - Informações das contribuições sociais por trabalhador", TagAssinatura = "evtBasesTrab", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtIrrfBenef", new InfSchema { Tag = "evtIrrfBenef", ID = InfSchemas.Count + 1, ArquivoXSD = "evtIrrfBenef.xsd", Descricao = "S5002 - Imposto de Renda Retido na Fonte", TagAssinatura = "evtIrrfBenef", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("eSocial-evtCS", new InfSchema { Tag = "evtCS", ID = InfSchemas.Count + 1, ArquivoXSD = "evtCS.xsd", Descricao = "S5011 -  Informações das contribuições sociais consolidadas por contribuinte", TagAssinatura = "evtCS", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // Last eSocial entry. Its ID equals the count, which becomes MaxID below.
                InfSchemas.Add("eSocial-evtIrrf", new InfSchema { Tag = "evtIrrf", ID = InfSchemas.Count + 1, ArquivoXSD = "evtIrrf.xsd", Descricao = "S5012 - Informações do IRRF consolidadas por contribuinte", TagAssinatura = "evtIrrf", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // After this list loads, MaxID is 45, so any error code from 100 up fails
                // ValidarArqXML's range check.
                MaxID = InfSchemas.Count;
            }


            /// <summary>
            /// Carregar a lista com as informações dos tipos de XML do EFD Reinf 
            /// para poder definir qual é o tipo do XML que o componente está trabalhando
            /// </summary>
            public static void CriarListaIDXMLReinf()
            {
                // Same clear-then-add pattern as the eSocial list, with keys prefixed by "Reinf-".
                // The caller must pass "Reinf" as tag_assina for these keys to match.
                InfSchemas.Clear();
                InfSchemas.Add("Reinf-evtInfoContri", new InfSchema { Tag = "evtInfoContri", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInfoContribuinte-v1_05_01.xsd", Descricao = "R1000 - Informação Contribuinte", TagAssinatura = "evtInfoContri", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtTabProcesso", new InfSchema { Tag = "evtTabProcesso", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTabProcesso-v1_05_01.xsd", Descricao = "R1070 - Tabela de Processos", TagAssinatura = "evtTabProcesso", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtServTom", new InfSchema { Tag = "evtServTom", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTomadorServicos-v1_05_01.xsd", Descricao = "R2010 - Serviços Tomados", TagAssinatura = "evtServTom", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtServPrest", new InfSchema { Tag = "evtServPrest", ID = InfSchemas.Count + 1, ArquivoXSD = "evtPrestadorServicos-v1_05_01.xsd", Descricao = "R2020 - Serviços Prestados", TagAssinatura = "evtServPrest", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtAssocDespRec", new InfSchema { Tag = "evtAssocDespRec", ID = InfSchemas.Count + 1, ArquivoXSD = "evtRecursoRecebidoAssociacao-v1_05_01.xsd", Descricao = "R2030 - Recursos Recebidos por Associação Desportiva", TagAssinatura = "evtAssocDespRec", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtAssocDespRep", new InfSchema { Tag = "evtAssocDespRep", ID = InfSchemas.Count + 1, ArquivoXSD = "evtRecursoRepassadoAssociacao-v1_05_01.xsd", Descricao = "R2040 - Recursos Repassados para Associação Desportiva", TagAssinatura = "evtAssocDespRep", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtComProd", new InfSchema { Tag = "evtComProd", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInfoProdRural-v1_05_01.xsd", Descricao = "R2050 - Comercialização da Produção por Produtor Rural PJ/Agroindústria", TagAssinatura = "evtComProd", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtCPRB", new InfSchema { Tag = "evtCPRB", ID = InfSchemas.Count + 1, ArquivoXSD = "evtInfoCPRB-v1_05_01.xsd", Descricao = "R2060 - Contribuição Previdenciária sobre a Receita Bruta - CPRB", TagAssinatura = "evtCPRB", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtPgtosDivs", new InfSchema { Tag = "evtPgtosDivs", ID = InfSchemas.Count + 1, ArquivoXSD = "evtPgtosDivs.xsd", Descricao = "R2070 - Retenções na Fonte - IR, CSLL, Cofins, PIS/PASEP", TagAssinatura = "evtPgtosDivs", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtReabreEvPer", new InfSchema { Tag = "evtReabreEvPer", ID = InfSchemas.Count + 1, ArquivoXSD = "evtReabreEvPer-v1_05_01.xsd", Descricao = "R2098 - Reabertura dos Eventos Periódicos", TagAssinatura = "evtReabreEvPer", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtFechaEvPer", new InfSchema { Tag = "evtFechaEvPer", ID = InfSchemas.Count + 1, ArquivoXSD = "evtFechamento-v1_05_01.xsd", Descricao = "R2099 - Fechamento dos Eventos Periódicos", TagAssinatura = "evtFechaEvPer", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtEspDesportivo", new InfSchema { Tag = "evtEspDesportivo", ID = InfSchemas.Count + 1, ArquivoXSD = "evtEspDesportivo-v1_05_01.xsd", Descricao = "R3010 - Receita de Espetáculo Desportivo", TagAssinatura = "evtEspDesportivo", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // Shares its schema file with the evtTotalContrib entry below. Only the
                // description and tag differ.
                InfSchemas.Add("Reinf-evtTotal", new InfSchema { Tag = "evtTotal", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTotal.xsd", Descricao = "R5001 - Informações de bases e tributos por evento", TagAssinatura = "evtTotal", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtAqProd", new InfSchema { Tag = "evtAqProd", ID = InfSchemas.Count + 1, ArquivoXSD = "evtAquisicaoProdRural-v1_05_01.xsd", Descricao = "R2055 - Informações Produtor Rural", TagAssinatura = "evtAqProd", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtTotalContrib", new InfSchema { Tag = "evtTotalContrib", ID = InfSchemas.Count + 1, ArquivoXSD = "evtTotal.xsd", Descricao = "R5011 - Informações de bases e tributos consolidadas por período de apuração", TagAssinatura = "evtTotalContrib", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                InfSchemas.Add("Reinf-evtExclusao", new InfSchema { Tag = "evtExclusao", ID = InfSchemas.Count + 1, ArquivoXSD = "evtExclusao-v1_05_01.xsd", Descricao = "R9000 - Exclusão de Eventos", TagAssinatura = "evtExclusao", TagAtributoId = "Id", TargetNameSpace = string.Empty });
                // Entry for the lot wrapper. Unlike the event rows, its signature and Id tag names
                // are empty strings. Because the element scan stops at the first match, a lot file
                // is identified by its root unless an earlier element matches.
                InfSchemas.Add("Reinf-loteEventos", new InfSchema { Tag = "loteEventos", ID = InfSchemas.Count + 1, ArquivoXSD = "envioLoteEventos-v1_05_01.xsd", Descricao = "EFDReinf - XML de Envio de Lote de Eventos", TagAssinatura = "", TagAtributoId = "", TargetNameSpace = "" });
                // With this list loaded, MaxID is 17.
                MaxID = InfSchemas.Count;
            }
        }

        /// <summary>
        /// Validar o arquivo XML e retornar a mensagem de inconsistência (vazia se estiver correto)
        /// </summary>
        /// <returns></returns>
        public string ValidarArqXML(String arquivo)
        {
            // An empty return means the file passed validation.
            string cRetorno = "";            

            // Only a real table ID, from 1 to MaxID, leads to schema checking. Error codes 100 to
            // 103 are above MaxID for both lists: for example 102 is greater than 45, so it takes
            // the else branch and reports the identification message.
            if ((TipoArqXml.nRetornoTipoArq >= 1) && (TipoArqXml.nRetornoTipoArq <= SchemaXML.MaxID))
            {
                // Validar sets Retorno and RetornoString. This method only formats them.
                Validar(arquivo);
                // Any non-zero code (1, 2 or 3) counts as a failure and gets the same heading.
                if (Retorno != 0)
                {
                    cRetorno = "XML INCONSISTENTE!\r\n\r\n" + RetornoString;
                }
            }
            else
            {
                // For an unidentified file, the message comes from TipoArquivoXML, for example the
                // 102 text listing the lookup failure.
                cRetorno = "XML INCONSISTENTE!\r\n\r\n" + TipoArqXml.cRetornoTipoArq;
            }

            return cRetorno;
        }

        /// <summary>
        /// Validar o arquivo XML contra o SCHEMA XSD
        /// </summary>
        /// <param name="cRotaArqXML"></param>
        public void Validar(String cRotaArqXML)
        {
            Boolean boXmlPastaOK;
            Boolean boXsdPastaOK;
            Boolean boPastaXSD;
            String cRotaArqPastaSchema;

            // Both existence checks run before anything else, and the result decides between the
            // full validation and the file-not-found codes.
            boXmlPastaOK = File.Exists(cRotaArqXML);

            // Plain concatenation that relies on PastaSchema ending with a backslash. For example,
            // the schemas folder plus "evtRemun.xsd" gives the full path.
            cRotaArqPastaSchema = this.PastaSchema + this.TipoArqXml.cArquivoSchema;

            boXsdPastaOK = File.Exists(cRotaArqPastaSchema);

            // True when a schema name was identified. It only decides whether a missing schema is
            // reported as code 3.
            boPastaXSD = !(string.IsNullOrEmpty(TipoArqXml.cArquivoSchema));


            // Reset so the result of a previous call on this instance does not leak into this one.
            Retorno = 0;
            RetornoString = "";

            // Both flags are already computed, so the non-short-circuit & behaves the same as &&.
            if (boXmlPastaOK & boXsdPastaOK)
            {
                XmlReader reader = null;

                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Schema validation makes the reader check each node against settings.Schemas
                    // as it is read.
                    settings.ValidationType = ValidationType.Schema;
                    XmlSchemaSet schemas = new XmlSchemaSet();
                    settings.Schemas = schemas;

                    // Every table entry has an empty TargetNameSpace, so for both lists the schema
                    // is added under Propriedade.nsURI. A schema that fails to load or compile
                    // throws here and is reported by the outer catch.
                    if (TipoArqXml.TargetNameSpace != string.Empty)
                        schemas.Add(TipoArqXml.TargetNameSpace, cRotaArqPastaSchema);
                    else
                        schemas.Add(Propriedade.nsURI, cRotaArqPastaSchema);

                    // With a handler attached, validation errors are reported to it and reading
                    // goes on, so all of them are collected. With no handler, the first error
                    // would be thrown as an exception.
                    settings.ValidationEventHandler += new ValidationEventHandler(this.reader_ValidationEventHandler);

                    // Opens the XML file. Validation happens as Read is called below.
                    reader = XmlReader.Create(cRotaArqXML, settings);

                    // Emptied here, after the reader is created and before reading, so only
                    // messages from this run are gathered.
                    cErro = "";
                    // Efetuar a leitura e validação contra o XML Schema utilizado
                    try
                    {
                        // The empty loop only drives the reader, because validation happens as
                        // each node is read. A well-formedness XmlException lands in the catch,
                        // and its message follows whatever the handler had gathered so far.
                        while (reader.Read())
                        { }
                    }
                    catch (Exception e)
                    {
                        // Appending with += keeps the validation messages gathered before the read
                        // failed.
                        cErro += e.Message;
                    }

                    // Fechar o objeto reader
                    reader.Close();
                }
                catch (Exception e)
                {
                    // Reader is null when the failure happened before XmlReader.Create returned.
                    if (reader != null)
                        reader.Close();

                    // Plain assignment: this single message replaces anything gathered earlier in
                    // the call.
                    cErro = e.Message + "\r\n";
                }

                // The outcome depends only on whether cErro holds any text.
                Retorno = 0;
                RetornoString = "";
                if (cErro != "")
                {
                    // Code 1 means schema errors or a read failure were found in files that both
                    // exist.
                    Retorno = 1;

                    // The report lists the XML and schema paths, then one line per error, and ends
                    // with a closing marker. ValidarArqXML adds a heading on top.
                    RetornoString = "Início da validação...\r\n\r\n";
                    RetornoString += "Arquivo XML: " + cRotaArqXML + "\r\n";
                    RetornoString += "Arquivo SCHEMA: " + cRotaArqPastaSchema + "\r\n\r\n";

                    RetornoString += cErro;

                    RetornoString += "\r\n...Final da validação";
                }
            }
            else
            {
                // A missing XML file gives code 2. It is checked first, so it wins over a missing
                // schema.
                if (!boXmlPastaOK)
                {
                    Retorno = 2;
                    RetornoString = "Arquivo XML não foi encontrato";
                }
                else if (!boXsdPastaOK & boPastaXSD)
                {
                    // Code 3 is used only when a schema name exists but the file is missing. When
                    // the name is empty and the XML exists, neither code is set: Retorno stays 0
                    // and RetornoString stays empty.
                    Retorno = 3;
                    RetornoString = "Arquivo XSD (schema) não foi encontrado em " + cRotaArqPastaSchema;
                }
            }
        }

        /// <summary>
        /// Disparar erros de validação
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reader_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Adds one line per problem, such as "Linha: 5 Coluna: 12 Erro: " followed by the
            // message. The position comes from the exception attached to the event.
            this.cErro = this.cErro + "Linha: " + e.Exception.LineNumber.ToString() + " Coluna: " + e.Exception.LinePosition.ToString() + " Erro: " + e.Exception.Message + "\r\n";
        }

        /// <summary>
        /// Static settings shared by every instance: the schema namespace and the folders built
        /// from the executable's location.
        /// </summary>
        public class Propriedade
        {
            public const string NomePastaXMLAssinado = @"\Assinado";
            public const string NomeArqConfig = "UniNfeConfig.xml";
            /// <summary>
            /// Namespace under which Validar adds the schema when the table entry has none. It is
            /// static, so the value held at validation time applies to all instances.
            /// </summary>
            public static string nsURI { get; set; }
            public static Assembly AssemblyEXE;

            public static string PastaExecutavel
            {
                get
                {
                    // Folder of the running executable, taken from the Windows Forms Application
                    // class.
                    return Path.GetDirectoryName(Application.ExecutablePath);
                }
            }

            public static string PastaSchemas
            {
                get
                {                
                    // The trailing backslash lets Validar append a schema file name with plain
                    // string concatenation.
                    return PastaExecutavel + "\\esocial\\schemas\\";
                }
            }
        }
    }
}
