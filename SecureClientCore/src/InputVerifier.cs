using System.Linq;

namespace SecureClientCore
{
  public static class InputVerifier
  {
    public const int ID_MAX_LENGTH = 16;

    // ASCII letters A-Z (either case) and digits only
    public static bool LetterAndDigitsOnly(string input)
    {
      return input.All(c => char.IsAsciiLetter(c) || char.IsAsciiDigit(c));
    }

    public static bool DigitsOnly(string input)
    {
      return input.All(char.IsAsciiDigit);
    }

    // At least 8 characters with an upper-case letter, a lower-case letter and a digit
    public static bool PasswordRulesCheck(string password)
    {
      return password.Length >= 8
          && password.Any(char.IsUpper)
          && password.Any(char.IsLower)
          && password.Any(char.IsDigit);
    }
  }
}
