/*
 * Builds and parses the comma-separated subject name used for signing requests, holding a country
 * code, signer name and serial number. One constructor takes the three values directly. The other
 * extracts them from a subject string with GetFlagValue, which CertificateManager also applies to
 * certificate subjects.
 */
using System;
using System.Collections.Generic;

namespace SecureClientCore
{
  internal class CsrSubject
  {
    public static readonly string COUNTRY_FLAG = "C=";
    public static readonly string NAME_FLAG = "CN=";
    public static readonly string SERIAL_FLAG = "SERIALNUMBER=";
    public static readonly string DELIMITER = ", ";

    public string CountryCode { get; set; }
    public string SignerName { get; set; }
    public string SerialNumber { get; set; }

    public CsrSubject(string countryCode, string signerName, string serialNumber)
    {
      CountryCode = countryCode;
      SignerName = signerName;
      SerialNumber = serialNumber;
    }

    public CsrSubject(string subjectString)
    {
      CountryCode = GetFlagValue(subjectString, COUNTRY_FLAG);
      SignerName = GetFlagValue(subjectString, NAME_FLAG);
      SerialNumber = GetFlagValue(subjectString, SERIAL_FLAG);
    }

    /// <summary>
    /// The order is fixed: country "FI", name "JS1234" and serial "987654" give "C=FI, CN=JS1234,
    /// SERIALNUMBER=987654".
    /// </summary>
    public string GetSubjectString()
    {
      return COUNTRY_FLAG + CountryCode + DELIMITER
           + NAME_FLAG + SignerName + DELIMITER
           + SERIAL_FLAG + SerialNumber;
    }

    /// <summary>
    /// Returns the text after the first occurrence of flag, up to the next ", " or the end of the
    /// string. For example, "CN=" in "C=FI, CN=JS1234, SERIALNUMBER=987654" yields "JS1234". Throws
    /// ArgumentException when the flag does not occur at all.
    /// </summary>
    public static string GetFlagValue(string csrString, string flag)
    {
      int flagIndex = csrString.IndexOf(flag);
      if(flagIndex < 0)
      {
        throw new ArgumentException("No " + flag + " value in '" + csrString + "'");
      }
      string s = csrString.Substring(flagIndex + flag.Length);
      int nextDelimiter = s.IndexOf(DELIMITER);
      if(nextDelimiter >= 0)
      {
        s = s.Remove(nextDelimiter);
      }
      return s;
    }

  }
}
