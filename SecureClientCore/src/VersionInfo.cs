/*
 * Version of the client as a const, which referencing code copies at compile time.
 */
namespace SecureClientCore
{
  public static class VersionInfo
  {
    public const string SOFTWARE_VERSION = "1.0.0";
  }
}
