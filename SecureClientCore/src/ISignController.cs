/*
 * Contract for signing one file for a signer into an output folder.
 */
namespace SecureClientCore
{
  public interface ISignController
  {
    ResultObject Sign(string customerId, string signerId, string filePath, string outputFolder, string hashAlgo);
  }
}
