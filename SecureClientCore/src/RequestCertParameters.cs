/*
 * Form values for a certificate request or renewal; every string defaults to empty rather than
 * null, and KeyLength stays text until SetKeyParameters checks it.
 */
namespace SecureClientCore
{
  public class RequestCertParameters
  {
    public string CertificateReceiver { get; set; } = "";
    public string UserId { get; set; } = "";
    public string SMSActivationCode { get; set; } = "";
    public string CountryCode { get; set; } = "";
    public bool SaveToFile { get; set; }
    public string UserPin { get; set; } = "";
    public string KeyLength { get; set; } = "";
    public string HashAlgo { get; set; } = "";
    public string ServerAddress { get; set; } = "";
    public string FilePath { get; set; } = "";
  }
}
