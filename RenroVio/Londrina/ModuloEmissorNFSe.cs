namespace RenroVio.Londrina {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ModuloEmissorNFSeBinding", Namespace="urn:sigiss_ws")]
    public partial class ModuloEmissorNFSe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ModuloEmissorNFSe() {
            this.Url = "https://iss.londrina.pr.gov.br/ws/v1_01/sigiss_ws.php";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#GerarNota", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota GerarNota(tcDescricaoRps DescricaoRps, out tcEstruturaDescricaoErros[] Mensagens) {
            object[] results = this.Invoke("GerarNota", new object[] {
                        DescricaoRps});
            Mensagens = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#CancelarNota", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota CancelarNota(tcDescricaoCancelaNota DadosCancelaNota, out tcEstruturaDescricaoErros[] Mensagens) {
            object[] results = this.Invoke("CancelarNota", new object[] {
                        DadosCancelaNota});
            Mensagens = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#ConsultarNfseServicoPrestado", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public string ConsultarNfseServicoPrestado(tcConsultarNfseServicoPrestadoEnvio DadosConsulta, out tcEstruturaDescricaoErros[] Mensagens) {
            object[] results = this.Invoke("ConsultarNfseServicoPrestado", new object[] {
                        DadosConsulta});
            Mensagens = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((string)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDescricaoRps {
        
        /// <remarks/>
        public int ccm;
        
        /// <remarks/>
        public string cnpj;
        
        /// <remarks/>
        public string cpf;
        
        /// <remarks/>
        public string senha;
        
        /// <remarks/>
        public int servico;
        
        /// <remarks/>
        public string situacao;
        
        /// <remarks/>
        public string valor;
        
        /// <remarks/>
        public string @base;
        
        /// <remarks/>
        public string descricaoNF;
        
        /// <remarks/>
        public int tomador_tipo;
        
        /// <remarks/>
        public string tomador_cnpj;
        
        /// <remarks/>
        public string tomador_email;
        
        /// <remarks/>
        public string tomador_im;
        
        /// <remarks/>
        public string tomador_razao;
        
        /// <remarks/>
        public string tomador_endereco;
        
        /// <remarks/>
        public string tomador_numero;
        
        /// <remarks/>
        public string tomador_complemento;
        
        /// <remarks/>
        public string tomador_bairro;
        
        /// <remarks/>
        public string tomador_CEP;
        
        /// <remarks/>
        public string tomador_cod_cidade;
        
        /// <remarks/>
        public string tomador_fone;
        
        /// <remarks/>
        public int rps_num;
        
        /// <remarks/>
        public string rps_serie;
        
        /// <remarks/>
        public int rps_dia;
        
        /// <remarks/>
        public int rps_mes;
        
        /// <remarks/>
        public int rps_ano;
        
        /// <remarks/>
        public string aliquota;
        
        /// <remarks/>
        public string retencao_iss;
        
        /// <remarks/>
        public string ir;
        
        /// <remarks/>
        public string pis;
        
        /// <remarks/>
        public string cofins;
        
        /// <remarks/>
        public string csll;
        
        /// <remarks/>
        public string inss;
        
        /// <remarks/>
        public string cod_municipio_prestacao_servico;
        
        /// <remarks/>
        public string cod_municipio_incidencia;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDescricaoCancelaNota {
        
        /// <remarks/>
        public int ccm;
        
        /// <remarks/>
        public string cnpj;
        
        /// <remarks/>
        public string cpf;
        
        /// <remarks/>
        public string senha;
        
        /// <remarks/>
        public int nota;
        
        /// <remarks/>
        public string motivo;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcConsultarNfseServicoPrestadoEnvio {
        
        /// <remarks/>
        public int ccm;
        
        /// <remarks/>
        public string cnpj;
        
        /// <remarks/>
        public string cpf;
        
        /// <remarks/>
        public string senha;
        
        /// <remarks/>
        public int numero_nfse;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcRetornoNota {
        
        /// <remarks/>
        public int Resultado;
        
        /// <remarks/>
        public int Nota;
        
        /// <remarks/>
        public string LinkImpressao;
        
        /// <remarks/>
        public string autenticidade;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcEstruturaDescricaoErros {
        
        /// <remarks/>
        public string id;
        
        /// <remarks/>
        public string DescricaoErro;
    }
}
