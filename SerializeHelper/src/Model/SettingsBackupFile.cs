/*
 * Describes one backup file found by AppSettingsHelper. It splits the full path into folder, name
 * and stem and reads the backup time from the name.
 */
using System;
using System.IO;

namespace SerializeHelper.Model
{
    public class SettingsBackupFile
    {
        public string SettingsFilePath { get; }
        public string SettingsFileName { get; }
        public string SettingsFileNameWithoutExtension { get; set; }
        public string SettingsFullpath { get; set; }
        public DateTime SettingsTime { get; }

        public SettingsBackupFile(string settingsBackupPath)
        {
            SettingsFilePath = Path.GetDirectoryName(settingsBackupPath);
            SettingsFileName = Path.GetFileName(settingsBackupPath);
            SettingsFileNameWithoutExtension = Path.GetFileNameWithoutExtension(settingsBackupPath);
            SettingsFullpath = settingsBackupPath;
            try
            {
                // The stem is split on '-' and part 2 is taken, so
                // "Settings-Backup-yyyyMMddHHmmss" yields the stamp. A base name containing a
                // hyphen or a malformed stamp makes parsing fail, and SettingsTime then stays
                // DateTime.MinValue.
                var backupTime = SettingsFileNameWithoutExtension.Split('-')[2];
                SettingsTime = DateTime.ParseExact(backupTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }
    }
}
