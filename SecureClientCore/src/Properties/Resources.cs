/*
 * Gives the embedded CA certificates and licence text as strings, looking each manifest resource
 * up by its exact name and reading it anew on every property access. A name with no matching
 * resource yields a null stream, which StreamReader rejects with an exception.
 */
using System.IO;

namespace SecureClientCore.Properties
{
  // The files of src/Resources, embedded under their file names
  internal static class Resources
  {
    internal static string Miderel_Prod_Corporate_CA_01 => Read("Miderel_Prod_Corporate_CA_01.pem");
    internal static string Miderel_Prod_Corporate_CA_04 => Read("Miderel_Prod_Corporate_CA_04.pem");
    internal static string Miderel_Test_Corporate_CA_03 => Read("Miderel_Test_Corporate_CA_03.pem");
    internal static string Miderel_Test_Corporate_CA_04 => Read("Miderel_Test_Corporate_CA_04.pem");
    internal static string EULA => Read("EULA.txt");

    private static string Read(string name)
    {
      using Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name);
      using StreamReader reader = new StreamReader(stream);
      return reader.ReadToEnd();
    }
  }
}
