// Clientes dos serviços web SOAP da EFD-Reinf (recepção de lotes e consultas), no padrão do código gerado pelo
// wsdl.exe, só com as operações que o Dll_esocial chama; o Url padrão vem de Properties.Settings.
namespace Peltedor.br.gov.reinf.webservices {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RecepcaoLoteReinf", Namespace="http://sped.fazenda.gov.br/")]
    public partial class RecepcaoLoteReinf : SoapHttpClientProtocol {
        
        /// <remarks/>
        public RecepcaoLoteReinf() {
            this.Url = global::Peltedor.Properties.Settings.Default.Peltedor_br_gov_reinf_webservices_RecepcaoLoteReinf;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://sped.fazenda.gov.br/RecepcaoLoteReinf/ReceberLoteEventos", RequestNamespace="http://sped.fazenda.gov.br/", ResponseNamespace="http://sped.fazenda.gov.br/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode ReceberLoteEventos(XmlNode loteEventos) {
            object[] results = this.Invoke("ReceberLoteEventos", new object[] {
                        loteEventos});
            return ((XmlNode)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ReceberLoteEventosCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ReceberLoteEventosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlNode Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlNode)(this.results[0]));
            }
        }
    }
}

namespace Peltedor.br.gov.reinf.webservices.consulta {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ConsultasReinf", Namespace="http://sped.fazenda.gov.br/")]
    public partial class ConsultasReinf : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ConsultasReinf() {
            this.Url = global::Peltedor.Properties.Settings.Default.Peltedor_br_gov_reinf_webservices_consulta_ConsultasReinf;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://sped.fazenda.gov.br/ConsultasReinf/ConsultaResultadoFechamento2099", RequestNamespace="http://sped.fazenda.gov.br/", ResponseNamespace="http://sped.fazenda.gov.br/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode ConsultaResultadoFechamento2099(int tipoInscricaoContribuinte, string numeroInscricaoContribuinte, string numeroProtocoloFechamento) {
            object[] results = this.Invoke("ConsultaResultadoFechamento2099", new object[] {
                        tipoInscricaoContribuinte,
                        numeroInscricaoContribuinte,
                        numeroProtocoloFechamento});
            return ((XmlNode)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConsultaResultadoFechamento2099CompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ConsultaResultadoFechamento2099CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public XmlNode Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlNode)(this.results[0]));
            }
        }
    }
    
    // Os eventos das consultas de recibo que o código não chama: sem Result.
    public partial class ConsultaReciboEvento1000CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento1000CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento1070CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento1070CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2010CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2010CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2020CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2020CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2030CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2030CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2040CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2040CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2050CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2050CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2055CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2055CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2060CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2060CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2098CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2098CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento2099CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento2099CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class ConsultaReciboEvento3010CompletedEventArgs : AsyncCompletedEventArgs {
        internal ConsultaReciboEvento3010CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
}
