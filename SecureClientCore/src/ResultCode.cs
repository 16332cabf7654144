namespace SecureClientCore
{
  // Response codes of the certificate service that the client explains to the user
  public enum ResultCode
  {
    UNAUTHORIZED = 32,
    NAME_MISMATCH = 33,
    ACTIVATION_CODE_MISMATCH = 34
  }
}
