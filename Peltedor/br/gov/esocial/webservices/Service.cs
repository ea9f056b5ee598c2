namespace Peltedor.br.gov.esocial.webservices {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void EnviarLoteEventosCompletedEventHandler(object sender, EnviarLoteEventosCompletedEventArgs e);
}

namespace Peltedor.br.gov.esocial.webservices.consulta {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultarLoteEventosCompletedEventHandler(object sender, ConsultarLoteEventosCompletedEventArgs e);
}

namespace Peltedor.br.gov.esocial.webservices.download {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void SolicitarDownloadEventosPorIdCompletedEventHandler(object sender, SolicitarDownloadEventosPorIdCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void SolicitarDownloadEventosPorNrReciboCompletedEventHandler(object sender, SolicitarDownloadEventosPorNrReciboCompletedEventArgs e);
}

namespace Peltedor.br.gov.reinf.webservices {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ReceberLoteEventosCompletedEventHandler(object sender, ReceberLoteEventosCompletedEventArgs e);
}

namespace Peltedor.br.gov.reinf.webservices.consulta {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento1000CompletedEventHandler(object sender, ConsultaReciboEvento1000CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento1070CompletedEventHandler(object sender, ConsultaReciboEvento1070CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2010CompletedEventHandler(object sender, ConsultaReciboEvento2010CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2020CompletedEventHandler(object sender, ConsultaReciboEvento2020CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2030CompletedEventHandler(object sender, ConsultaReciboEvento2030CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2040CompletedEventHandler(object sender, ConsultaReciboEvento2040CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2050CompletedEventHandler(object sender, ConsultaReciboEvento2050CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2055CompletedEventHandler(object sender, ConsultaReciboEvento2055CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2060CompletedEventHandler(object sender, ConsultaReciboEvento2060CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2098CompletedEventHandler(object sender, ConsultaReciboEvento2098CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento2099CompletedEventHandler(object sender, ConsultaReciboEvento2099CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaReciboEvento3010CompletedEventHandler(object sender, ConsultaReciboEvento3010CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void ConsultaResultadoFechamento2099CompletedEventHandler(object sender, ConsultaResultadoFechamento2099CompletedEventArgs e);
}
