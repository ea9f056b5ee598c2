namespace RenroVio.Services
{
    // As NFS-e usam com estes nomes as classes de certificado da NFeCertificado35.
    public class Certificado : Seltara_certificado.Certificado
    {
    }

    public class Certificado2 : Seltara_certificado.Certificado2
    {
    }

    public class AssinaturaDigital : Seltara_certificado.AssinaturaDigital
    {
    }
}
