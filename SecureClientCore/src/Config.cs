/*
 * Holds the client's signer ID, sender ID, certificate service URL and output folder, and persists
 * them as JSON at ConfigPath. The path constructor records the path and tries to create its
 * directory. Load reads the file and copies the four values onto this instance, Save writes them
 * back, and SetDefault fills in built-in values. ConfigPath is left out of the JSON, so loading a
 * file never changes it. Load and Save log failures and return a failed ResultObject rather than
 * throwing.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SecureClientCore
{
  public class Config : IConfig
  {

    internal static readonly string DEFAULT_SIGNER_ID = "";
    internal static readonly string DEFAULT_SENDER_ID = "";
    internal static readonly string DEFAULT_SERVICE_URL = "https://filetransfer.miderel.com/services/CertificateService";
    internal static readonly string DEFAULT_OUTPUT_FOLDER = "C:\\MiderelSC\\";

    public string SignerID { get; set; }
    public string SenderID { get; set; }
    public string CertServiceURL { get; set; }
    public string OutputFolder { get; set; }

    [JsonIgnore]
    public string ConfigPath { get; private set; }

    /// <summary>
    /// A failure to create the directory is only logged, so the problem surfaces later when Load or
    /// Save touches the file.
    /// </summary>
    public Config(string configPath)
    {
      Log.WriteInfo("Setting config path to: " + configPath);
      ConfigPath = configPath;
      var dir = Path.GetDirectoryName(configPath);
      if (!Directory.Exists(dir))
      {
        try
        {
          Log.WriteInfo("Creating new config directory.");
          Directory.CreateDirectory(dir);
        }
        catch (Exception e)
        {
          Log.WriteError("Config directory creation Failed!");
          Log.WriteError(e.Message);
        }
      }
    }

    /// <summary>
    /// Parameterless constructor that JsonSerializer uses in Load to build the temporary instance;
    /// it leaves ConfigPath null.
    /// </summary>
    public Config() { }

    public ResultObject Load()
    {
      try
      {
        // Deserializing into a separate instance and copying each value keeps this object's
        // ConfigPath; values missing from the file come back as null.
        Config loadedConfig = JsonSerializer.Deserialize<Config>(File.ReadAllText(ConfigPath));
        SignerID = loadedConfig.SignerID;
        SenderID = loadedConfig.SenderID;
        CertServiceURL = loadedConfig.CertServiceURL;
        OutputFolder = loadedConfig.OutputFolder;
        Log.WriteInfo("Config Loaded");
        return new ResultObject(true);
      }
      catch (Exception e)
      {
        Log.WriteError("Config LOAD Failed!");
        Log.WriteError(e.Message);
        return new ResultObject(false, "Config load failed. " + Utils.ProcessFileException(e));
      }
    }

    public ResultObject Save()
    {
      try {
        string serializedConfig = JsonSerializer.Serialize(this);
        File.WriteAllText(ConfigPath, serializedConfig);
        Log.WriteInfo("Config saved!");
        return new ResultObject(true);
      }
      catch (Exception e)
      {
        Log.WriteError("Config SAVE Failed!");
        Log.WriteError(e.Message);
        return new ResultObject(false, "Config save failed. " + Utils.ProcessFileException(e));
      }
    }

    public void SetDefault()
    {
      Log.WriteInfo("Setting default config values");
      SignerID = DEFAULT_SIGNER_ID;
      SenderID = DEFAULT_SENDER_ID;
      CertServiceURL = DEFAULT_SERVICE_URL;
      OutputFolder = DEFAULT_OUTPUT_FOLDER;
    }

    /// <summary>
    /// Works on DEFAULT_OUTPUT_FOLDER, not on the OutputFolder property, and only logs a failure to
    /// create it.
    /// </summary>
    public void CreateDefaultOutputFolder()
    {
      if (!Directory.Exists(DEFAULT_OUTPUT_FOLDER))
      {
        Log.WriteInfo("The default output folder (" + DEFAULT_OUTPUT_FOLDER + ") does not exist.");
        try
        {
          Directory.CreateDirectory(DEFAULT_OUTPUT_FOLDER);
          Log.WriteInfo("Default output folder created.");
        }
        catch (Exception e)
        {
          Log.WriteError("Failed to create the default output folder (" + e.Message + ")");
        }
      }
      else
      {
        Log.WriteInfo("The default output folder (" + DEFAULT_OUTPUT_FOLDER + ") exists.");
      }
    }
  }
}
