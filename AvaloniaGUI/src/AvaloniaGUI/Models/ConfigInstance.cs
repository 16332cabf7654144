/*
 * Lazily creates one shared configuration, loading it from the config file under the local
 * application data folder and falling back to defaults when loading fails.
 */
using System;

using SecureClientCore;

namespace AvaloniaGUI.Models
{
    public class ConfigInstance 
    {
        public static readonly string CONFIG_NAME = "\\config.txt";
        public static readonly string MIDEREL_FOLDER = "\\MiderelSC";
        public static string LOCAL_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static IConfig config = null;
        public static IConfig GetInstance()
        {
            if (config == null)
            {
                // The path joins to LocalApplicationData\MiderelSC\config.txt, because each
                // constant carries its own leading backslash.
                config = new Config(LOCAL_PATH + MIDEREL_FOLDER + CONFIG_NAME);
                if (!config.Load().Success)
                {
                    config.SetDefault();
                }                
            }

            return config;
        }
    }
}
