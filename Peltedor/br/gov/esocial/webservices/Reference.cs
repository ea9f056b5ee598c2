// Clientes dos serviços web do eSocial (envio, consulta e download de lotes), no padrão do código gerado pelo
// wsdl.exe, só com as operações que o Dll_esocial chama; o Url padrão vem de Properties.Settings.
namespace Peltedor.br.gov.esocial.webservices {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsEnviarLoteEventos", Namespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0")]
    public partial class ServicoEnviarLoteEventos : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ServicoEnviarLoteEventos() {
            this.Url = global::Peltedor.Properties.Settings.Default.Peltedor_br_gov_esocial_webservices_ServicoEnviarLoteEventos;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0/ServicoEnviarLoteEventos/EnviarLoteEventos", RequestNamespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0", ResponseNamespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement EnviarLoteEventos(XmlElement loteEventos) {
            object[] results = this.Invoke("EnviarLoteEventos", new object[] {
                        loteEventos});
            return ((XmlElement)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EnviarLoteEventosCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal EnviarLoteEventosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }
}

namespace Peltedor.br.gov.esocial.webservices.consulta {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsConsultarLoteEventos", Namespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0")]
    public partial class ServicoConsultarLoteEventos : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ServicoConsultarLoteEventos() {
            this.Url = global::Peltedor.Properties.Settings.Default.Peltedor_br_gov_esocial_webservices_consulta_ServicoConsultarLoteEventos;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0/ServicoConsultarLoteEventos/ConsultarLoteEventos", RequestNamespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0", ResponseNamespace="http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement ConsultarLoteEventos(XmlElement consulta) {
            object[] results = this.Invoke("ConsultarLoteEventos", new object[] {
                        consulta});
            return ((XmlElement)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConsultarLoteEventosCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ConsultarLoteEventosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }
}

namespace Peltedor.br.gov.esocial.webservices.download {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsSolicitarDownloadEventos", Namespace="http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0")]
    public partial class WsSolicitarDownloadEventos : SoapHttpClientProtocol {
        
        /// <remarks/>
        public WsSolicitarDownloadEventos() {
            this.Url = global::Peltedor.Properties.Settings.Default.Peltedor_br_gov_esocial_webservices_download_WsSolicitarDownloadEventos;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0/ServicoSolicitarDownloadEventos/SolicitarDownloadEventosPorId", RequestNamespace="http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0", ResponseNamespace="http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement SolicitarDownloadEventosPorId(XmlElement solicitacao) {
            object[] results = this.Invoke("SolicitarDownloadEventosPorId", new object[] {
                        solicitacao});
            return ((XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0/ServicoSolicitarDownloadEventos/SolicitarDownloadEventosPorNrRecibo", RequestNamespace="http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0", ResponseNamespace="http://www.esocial.gov.br/servicos/empregador/download/solicitacao/v1_0_0", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement SolicitarDownloadEventosPorNrRecibo(XmlElement solicitacao) {
            object[] results = this.Invoke("SolicitarDownloadEventosPorNrRecibo", new object[] {
                        solicitacao});
            return ((XmlElement)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SolicitarDownloadEventosPorIdCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SolicitarDownloadEventosPorIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SolicitarDownloadEventosPorNrReciboCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SolicitarDownloadEventosPorNrReciboCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }
}
