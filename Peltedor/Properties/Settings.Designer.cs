namespace Peltedor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.producaorestrita.esocial.gov.br/servicos/empregador/enviar" +
            "loteeventos/WsEnviarLoteEventos.svc")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Peltedor_br_gov_esocial_webservices_ServicoEnviarLoteEventos {
            get {
                return ((string)(this["Peltedor_br_gov_esocial_webservices_ServicoEnviarLoteEventos"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.producaorestrita.esocial.gov.br/servicos/empregador/consult" +
            "arloteeventos/WsConsultarLoteEventos.svc")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Peltedor_br_gov_esocial_webservices_consulta_ServicoConsultarLoteEventos {
            get {
                return ((string)(this["Peltedor_br_gov_esocial_webservices_consulta_ServicoConsultarLoteEventos"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.download.esocial.gov.br/servicos/empregador/dwlcirurgico/Ws" +
            "SolicitarDownloadEventos.svc")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Peltedor_br_gov_esocial_webservices_download_WsSolicitarDownloadEventos {
            get {
                return ((string)(this["Peltedor_br_gov_esocial_webservices_download_WsSolicitarDownloadEventos"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://preprodefdreinf.receita.fazenda.gov.br/WsREINF/RecepcaoLoteReinf.svc")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Peltedor_br_gov_reinf_webservices_RecepcaoLoteReinf {
            get {
                return ((string)(this["Peltedor_br_gov_reinf_webservices_RecepcaoLoteReinf"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://preprodefdreinf.receita.fazenda.gov.br/WsREINFConsultas/ConsultasReinf.s" +
            "vc")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Peltedor_br_gov_reinf_webservices_consulta_ConsultasReinf {
            get {
                return ((string)(this["Peltedor_br_gov_reinf_webservices_consulta_ConsultasReinf"]));
            }
        }
    }
}
