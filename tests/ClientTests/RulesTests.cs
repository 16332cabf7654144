/*
 * Unit tests, run without the UI, for the input checks, for Config load and save failures, and for
 * the file error messages. The character checks accept ASCII only, so letters or digits from other
 * scripts and full-width digits fail. Config failures come back as a ResultObject with Success
 * false and a readable message, and each config test works in a fresh temporary folder.
 */
using System;
using System.IO;
using SecureClientCore;
using Xunit;

namespace ClientTests
{
  public class RulesTests
  {
    [Theory]
    [InlineData("AbC123", true)]
    [InlineData("ab-12", false)]
    [InlineData("ÄBC1", false)]
    [InlineData("١٢٣", false)]
    public void LetterAndDigitsOnly_TakesAsciiLettersAndDigitsOnly(string input, bool valid)
    {
      Assert.Equal(valid, InputVerifier.LetterAndDigitsOnly(input));
    }

    [Theory]
    [InlineData("0123456789", true)]
    [InlineData("12 34", false)]
    [InlineData("１２３", false)]
    public void DigitsOnly_TakesAsciiDigitsOnly(string input, bool valid)
    {
      Assert.Equal(valid, InputVerifier.DigitsOnly(input));
    }

    [Theory]
    [InlineData("Secret12", true)]
    [InlineData("Secre12", false)]
    [InlineData("secret12", false)]
    [InlineData("SECRET12", false)]
    [InlineData("Secretxy", false)]
    public void PasswordRules_EightCharactersWithUpperLowerAndDigit(string password, bool valid)
    {
      Assert.Equal(valid, InputVerifier.PasswordRulesCheck(password));
    }

    [Fact]
    public void ConfigLoad_MissingOrBrokenFile_FailsWithAReason_AndKeepsTheValues()
    {
      string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "config.txt");
      // The value set before loading must survive both failed loads.
      Config config = new Config(path) { SignerID = "KEPT" };

      ResultObject missing = config.Load();
      // Written only after the first load, so the same Config first sees no file and then text
      // that is not JSON.
      File.WriteAllText(path, "{ not json");
      ResultObject broken = config.Load();

      Assert.False(missing.Success);
      Assert.StartsWith("Config load failed. The file could not be read or written", missing.Message);
      Assert.False(broken.Success);
      Assert.Equal("KEPT", config.SignerID);
    }

    [Fact]
    public void ConfigSave_WhereTheFolderIsAFile_FailsWithAReason()
    {
      string notAFolder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "file");
      // A plain file stands where the folder should be, so the save path runs through a file.
      File.WriteAllText(notAFolder, "");
      Config config = new Config(Path.Combine(notAFolder, "config.txt"));

      ResultObject result = config.Save();

      Assert.False(result.Success);
      // The text after the prefix matches the folder reason that ProcessFileException gives below.
      Assert.Equal("Config save failed. The folder was not found. Please check the folder.", result.Message);
    }

    [Fact]
    public void ProcessFileException_GivesAReasonByKind()
    {
      Assert.StartsWith("Access denied.", Utils.ProcessFileException(new UnauthorizedAccessException()));
      // DirectoryNotFoundException derives from IOException, yet it must get the folder reason and
      // not the in-use one.
      Assert.StartsWith("The folder was not found.", Utils.ProcessFileException(new DirectoryNotFoundException()));
      Assert.Contains("in use by another program", Utils.ProcessFileException(new IOException("locked")));
      // Any other kind of exception gives back its own message unchanged.
      Assert.Equal("bad", Utils.ProcessFileException(new ArgumentException("bad")));
    }
  }
}
