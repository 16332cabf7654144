/*
 * Contract for obtaining a user certificate, new or renewed, plus the country list offered for
 * selection. Each entry is a display string of a two-letter code, " - " and the name, so the code
 * is the part before the separator. Order matters wherever an entry is chosen by index: index 0 is
 * DK and index 1 is FI, the index the form tests use as a valid country, while -1 means none is
 * chosen.
 */
namespace SecureClientCore
{
  /// <summary>
  /// The array is a static field of the interface, so all callers share one instance; readonly
  /// fixes only the reference, not the entries, and any reordering changes what each index selects.
  /// </summary>
  public interface IGenerateCertificateController
  {
    // "CC - Country name" entries: the Nordic countries first, SE last among them, then the other
    // ISO 3166-1 countries by code
    public static readonly string[] COUNTRY_CODES = new string[]
    {
      "DK - Denmark", "FI - Finland", "IS - Iceland", "NO - Norway", "SE - Sweden", "AD - Andorra",
      "AE - United Arab Emirates", "AF - Afghanistan", "AG - Antigua and Barbuda", "AI - Anguilla",
      "AL - Albania", "AM - Armenia", "AO - Angola", "AQ - Antarctica", "AR - Argentina",
      "AS - American Samoa", "AT - Austria", "AU - Australia", "AW - Aruba", "AX - Åland Islands",
      "AZ - Azerbaijan", "BA - Bosnia and Herzegovina", "BB - Barbados", "BD - Bangladesh", "BE - Belgium",
      "BF - Burkina Faso", "BG - Bulgaria", "BH - Bahrain", "BI - Burundi", "BJ - Benin",
      "BL - Saint Barthélemy", "BM - Bermuda", "BN - Brunei Darussalam", "BO - Bolivia",
      "BQ - Bonaire, Sint Eustatius and Saba", "BR - Brazil", "BS - Bahamas", "BT - Bhutan",
      "BV - Bouvet Island", "BW - Botswana", "BY - Belarus", "BZ - Belize", "CA - Canada",
      "CC - Cocos (Keeling) Islands", "CD - Congo, Democratic Republic of the",
      "CF - Central African Republic", "CG - Congo", "CH - Switzerland", "CI - Côte d'Ivoire",
      "CK - Cook Islands", "CL - Chile", "CM - Cameroon", "CN - China", "CO - Colombia", "CR - Costa Rica",
      "CU - Cuba", "CV - Cabo Verde", "CW - Curaçao", "CX - Christmas Island", "CY - Cyprus", "CZ - Czechia",
      "DE - Germany", "DJ - Djibouti", "DM - Dominica", "DO - Dominican Republic", "DZ - Algeria",
      "EC - Ecuador", "EE - Estonia", "EG - Egypt", "EH - Western Sahara", "ER - Eritrea", "ES - Spain",
      "ET - Ethiopia", "FJ - Fiji", "FK - Falkland Islands (Malvinas)", "FM - Micronesia",
      "FO - Faroe Islands", "FR - France", "GA - Gabon", "GB - United Kingdom", "GD - Grenada",
      "GE - Georgia", "GF - French Guiana", "GG - Guernsey", "GH - Ghana", "GI - Gibraltar", "GL - Greenland",
      "GM - Gambia", "GN - Guinea", "GP - Guadeloupe", "GQ - Equatorial Guinea", "GR - Greece",
      "GS - South Georgia and the South Sandwich Islands", "GT - Guatemala", "GU - Guam",
      "GW - Guinea-Bissau", "GY - Guyana", "HK - Hong Kong", "HM - Heard Island and McDonald Islands",
      "HN - Honduras", "HR - Croatia", "HT - Haiti", "HU - Hungary", "ID - Indonesia", "IE - Ireland",
      "IL - Israel", "IM - Isle of Man", "IN - India", "IO - British Indian Ocean Territory", "IQ - Iraq",
      "IR - Iran", "IT - Italy", "JE - Jersey", "JM - Jamaica", "JO - Jordan", "JP - Japan", "KE - Kenya",
      "KG - Kyrgyzstan", "KH - Cambodia", "KI - Kiribati", "KM - Comoros", "KN - Saint Kitts and Nevis",
      "KP - Korea, Democratic People's Republic of", "KR - Korea, Republic of", "KW - Kuwait",
      "KY - Cayman Islands", "KZ - Kazakhstan", "LA - Lao People's Democratic Republic", "LB - Lebanon",
      "LC - Saint Lucia", "LI - Liechtenstein", "LK - Sri Lanka", "LR - Liberia", "LS - Lesotho",
      "LT - Lithuania", "LU - Luxembourg", "LV - Latvia", "LY - Libya", "MA - Morocco", "MC - Monaco",
      "MD - Moldova", "ME - Montenegro", "MF - Saint Martin (French part)", "MG - Madagascar",
      "MH - Marshall Islands", "MK - North Macedonia", "ML - Mali", "MM - Myanmar", "MN - Mongolia",
      "MO - Macao", "MP - Northern Mariana Islands", "MQ - Martinique", "MR - Mauritania", "MS - Montserrat",
      "MT - Malta", "MU - Mauritius", "MV - Maldives", "MW - Malawi", "MX - Mexico", "MY - Malaysia",
      "MZ - Mozambique", "NA - Namibia", "NC - New Caledonia", "NE - Niger", "NF - Norfolk Island",
      "NG - Nigeria", "NI - Nicaragua", "NL - Netherlands", "NP - Nepal", "NR - Nauru", "NU - Niue",
      "NZ - New Zealand", "OM - Oman", "PA - Panama", "PE - Peru", "PF - French Polynesia",
      "PG - Papua New Guinea", "PH - Philippines", "PK - Pakistan", "PL - Poland",
      "PM - Saint Pierre and Miquelon", "PN - Pitcairn", "PR - Puerto Rico", "PS - Palestine",
      "PT - Portugal", "PW - Palau", "PY - Paraguay", "QA - Qatar", "RE - Réunion", "RO - Romania",
      "RS - Serbia", "RU - Russian Federation", "RW - Rwanda", "SA - Saudi Arabia", "SB - Solomon Islands",
      "SC - Seychelles", "SD - Sudan", "SG - Singapore", "SH - Saint Helena, Ascension and Tristan da Cunha",
      "SI - Slovenia", "SJ - Svalbard and Jan Mayen", "SK - Slovakia", "SL - Sierra Leone", "SM - San Marino",
      "SN - Senegal", "SO - Somalia", "SR - Suriname", "SS - South Sudan", "ST - Sao Tome and Principe",
      "SV - El Salvador", "SX - Sint Maarten (Dutch part)", "SY - Syrian Arab Republic", "SZ - Eswatini",
      "TC - Turks and Caicos Islands", "TD - Chad", "TF - French Southern Territories", "TG - Togo",
      "TH - Thailand", "TJ - Tajikistan", "TK - Tokelau", "TL - Timor-Leste", "TM - Turkmenistan",
      "TN - Tunisia", "TO - Tonga", "TR - Türkiye", "TT - Trinidad and Tobago", "TV - Tuvalu", "TW - Taiwan",
      "TZ - Tanzania", "UA - Ukraine", "UG - Uganda", "UM - United States Minor Outlying Islands",
      "US - United States of America", "UY - Uruguay", "UZ - Uzbekistan", "VA - Holy See",
      "VC - Saint Vincent and the Grenadines", "VE - Venezuela", "VG - Virgin Islands (British)",
      "VI - Virgin Islands (U.S.)", "VN - Viet Nam", "VU - Vanuatu", "WF - Wallis and Futuna", "WS - Samoa",
      "YE - Yemen", "YT - Mayotte", "ZA - South Africa", "ZM - Zambia", "ZW - Zimbabwe"
    };

    /// <summary>
    /// GenerateCertificateController reads KeyLength and HashAlgo first, then UserId,
    /// CertificateReceiver and CountryCode for the CSR, SMSActivationCode as the HMAC key,
    /// ServerAddress, and SaveToFile with FilePath and UserPin for saving. A refused key setting
    /// fails before any key is made; otherwise the result is the first failure on the way or the
    /// result of the save.
    /// </summary>
    ResultObject RequestCertificate(RequestCertParameters parameters);
    /// <summary>
    /// In GenerateCertificateController only UserId, ServerAddress and the save fields count here:
    /// the identity is copied from the certificate found in the default store for UserId, and
    /// without such a certificate the call fails before any key is generated or any request is
    /// sent.
    /// </summary>
    ResultObject RenewCertificate(RequestCertParameters parameters);
  }
}
