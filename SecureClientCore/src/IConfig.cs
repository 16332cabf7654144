/*
 * Settings for signer, sender, service address and output folder, with loading, saving and
 * defaults.
 */
namespace SecureClientCore
{
  public interface IConfig
  {
    string SignerID { get; set; }
    string SenderID { get; set; }
    string CertServiceURL { get; set; }
    string OutputFolder { get; set; }

    ResultObject Load();
    ResultObject Save();
    void SetDefault();
    void CreateDefaultOutputFolder();
  }
}
