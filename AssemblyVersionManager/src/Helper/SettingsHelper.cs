/*
 * Loads and saves the settings as XML through a new AppSettingsHelper on each call. The helper is
 * rooted in the folder of the assembly that holds SettingsHelper.
 */
using System.IO;
using SerializeHelper;

namespace AssemblyVersionManager.Helper
{
    /// <summary>
    /// Loads and saves the VersionManagerSettings as XML in the program's own folder.
    /// </summary>
    public static class SettingsHelper
    {
        private static AppSettingsHelper<VersionManagerSettings> CreateAppSettingsHelper()
        {
            // Assembly.Location is a full file path, and GetDirectoryName cuts it down to the
            // folder.
            return new AppSettingsHelper<VersionManagerSettings>(Path.GetDirectoryName(typeof(SettingsHelper).Assembly.Location), SettingsFileType.XML)
            {
                DefaultSettings = new VersionManagerSettings()
            };
        }

        public static VersionManagerSettings LoadSettings()
        {
            return CreateAppSettingsHelper().LoadSettings();
        }

        public static void SaveSettings(VersionManagerSettings settings)
        {
            CreateAppSettingsHelper().SaveSettings(settings);
        }
    }
}
