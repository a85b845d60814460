/*
 * Keeps one settings object of type T in a single file, stored as XML or binary, and adds rotating
 * dated backups plus dialog-driven export and import. Every read goes through Deserializer and
 * every write through Serializer, and the SettingsFileType chosen at construction decides which
 * pair of methods is used. Saving first copies the current file to a dated .bak file in the backup
 * folder, prunes the oldest backups down to NumberOfSettingsBackups and refreshes
 * SettingsBackupFiles, then writes the new object. Errors never reach the caller as exceptions;
 * they go to the optional callback delegates, which stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SerializeHelper.Model;

namespace SerializeHelper
{
    /// <summary>
    /// Generic over the settings type T, which must be serializable by XmlSerializer or
    /// BinaryFormatter, depending on the file type given to the constructor.
    /// </summary>
    public class AppSettingsHelper<T>
    {
        private readonly string _settingsPath;
        /// <summary>
        /// Folder that is scanned for backups and receives new ones; it equals _settingsPath unless
        /// a custom backup path is given.
        /// </summary>
        private readonly string _backupSettingsPath;
        private readonly SettingsFileType _settingsFileType;
        /// <summary>
        /// Name of the settings file inside _settingsPath, and also the base name for dated
        /// backups.
        /// </summary>
        private readonly string _filename;

        /// <summary>
        /// Maximum number of backups left after each save. Null turns off both the backup copy and
        /// the pruning. With 0, a copy is made and then deleted at once by CleanupBackupFiles.
        /// </summary>
        public int? NumberOfSettingsBackups { get; set; } = 10;
        /// <summary>
        /// Returned by LoadSettings and ImportSettings only when the target file does not exist; a
        /// read error returns default(T) instead.
        /// </summary>
        public T DefaultSettings { get; set; }
        /// <summary>
        /// Snapshot of the backup folder, taken in the constructor and refreshed only after a
        /// backup succeeds in SaveSettings.
        /// </summary>
        public List<SettingsBackupFile> SettingsBackupFiles { get; private set; }
        /// <summary>
        /// Each callback runs synchronously on the calling thread and is skipped when null.
        /// </summary>
        public LoadSettingsFailedDelegate LoadSettingsFailed { get; set; }
        public LoadedSettingsSuccessDelegate LoadedSettingsSuccess { get; set; }
        public SaveSettingsFailedDelegate SaveSettingsFailed { get; set; }
        public BackupSettingsFailedDelegate BackupSettingsFailed { get; set; }
        public ExportFailedDelegate ExportFailed { get; set; }
        public ExportSuccessDelegate ExportSuccess { get; set; }
        public ImportFailedDelegate ImportFailed { get; set; }
        public ImportSuccessDelegate ImportSuccess { get; set; }

        public delegate void LoadSettingsFailedDelegate(Exception exception);

        public delegate void LoadedSettingsSuccessDelegate();

        public delegate void SaveSettingsFailedDelegate(Exception exception);

        public delegate void BackupSettingsFailedDelegate(Exception exception);

        public delegate void ExportFailedDelegate(Exception exception);

        public delegate void ExportSuccessDelegate();

        public delegate void ImportFailedDelegate(Exception exception);

        public delegate void ImportSuccessDelegate();

        public AppSettingsHelper(string settingsPath, SettingsFileType settingsFileType, string customFilename = null, string customBackupPath = null)
        {
            _settingsPath = settingsPath;
            _settingsFileType = settingsFileType;
            // A blank or whitespace custom backup path falls back to the settings folder, so the
            // backups sit beside the settings file.
            _backupSettingsPath = String.IsNullOrWhiteSpace(customBackupPath) ? settingsPath : customBackupPath;
            switch (settingsFileType)
            {
                case SettingsFileType.XML:
                    // Each format has its own default name when no custom filename is given.
                    _filename = String.IsNullOrWhiteSpace(customFilename) ? "Settings.config" : customFilename;
                    break;
                case SettingsFileType.Binary:
                    _filename = String.IsNullOrWhiteSpace(customFilename) ? "Settings.bin" : customFilename;
                    break;
            }

            // Scanned once here so that SettingsBackupFiles is already filled before any save
            // happens.
            SettingsBackupFiles = LoadBackupSettings();
        }

        /// <summary>
        /// Create a dated backup file path by appending "-Backup-" + current date to the filename and using the .bak extension.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string CreateDatedFile(string name)
        {
            // For "Settings.config" this yields "Settings-Backup-" followed by the 14-digit
            // yyyyMMddHHmmss stamp and ".bak". SettingsBackupFile later parses that same stamp
            // back out of the name.
            var fn = Path.GetFileNameWithoutExtension(name);
            return Path.Combine(_backupSettingsPath, $"{fn}-Backup-{DateTime.Now:yyyyMMddHHmmss}.bak");
        }

        private List<SettingsBackupFile> LoadBackupSettings()
        {
            // A missing backup folder yields an empty list rather than an exception.
            if (!Directory.Exists(_backupSettingsPath)) return new List<SettingsBackupFile>();
            // Any file whose path contains "-Backup-" and ends in ".bak" counts, whichever
            // settings file it was made from.
            return Directory.GetFiles(_backupSettingsPath)
               .Where(x => x.Contains("-Backup-") && x.EndsWith(".bak")).Select(x => new SettingsBackupFile(x))
                .ToList();
        }

        /// <summary>
        /// Reads the configured settings file, or the given backup instead, using that backup's own
        /// folder and name. A missing file returns DefaultSettings and still raises
        /// LoadedSettingsSuccess. A read error returns default(T) and raises LoadSettingsFailed.
        /// </summary>
        public T LoadSettings(SettingsBackupFile backupFile = null)
        {
            var returnObject = default(T);

            switch (_settingsFileType)
            {
                case SettingsFileType.XML:
                    SerializeHelperReturnParameter parameter;
                    returnObject = new Deserializer().OpenFromXml<T>(backupFile?.SettingsFilePath ?? _settingsPath, out parameter, DefaultSettings,
                        backupFile?.SettingsFileName ?? _filename);
                    if (!parameter.Successful)
                    {
                        LoadSettingsFailed?.Invoke(parameter.Exception);
                    }
                    else
                    {
                        LoadedSettingsSuccess?.Invoke();
                    }
                    break;
                case SettingsFileType.Binary:
                    SerializeHelperReturnParameter parameter2;
                    returnObject = new Deserializer().OpenFromBinary<T>(backupFile?.SettingsFilePath ?? _settingsPath, out parameter2, DefaultSettings,
                        backupFile?.SettingsFileName ?? _filename);
                    if (!parameter2.Successful)
                    {
                        LoadSettingsFailed?.Invoke(parameter2.Exception);
                    }
                    else
                    {
                        LoadedSettingsSuccess?.Invoke();
                    }
                    break;
            }

            return returnObject;
        }

        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="settings">Settings object</param>
        public void SaveSettings(T settings)
        {
            //Backup
            var settingsFile = Path.Combine(_settingsPath, _filename);
            // With no existing file, as on the very first save, there is nothing to back up.
            if (File.Exists(settingsFile))
            {
                if (NumberOfSettingsBackups != null)
                {
                    try
                    {
                        var newName = CreateDatedFile(_filename);

                        // Creates the backup folder on first use and does nothing when it already
                        // exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(newName));

                        // Two saves in the same second produce the same backup name, so this copy
                        // throws; the backup is then reported as failed, but the save still goes
                        // ahead.
                        File.Copy(settingsFile, newName);
                        
                        // Pruning runs before the rescan, so SettingsBackupFiles shows only what
                        // is left on disk.
                        CleanupBackupFiles();
                        SettingsBackupFiles = LoadBackupSettings();
                    }
                    catch (Exception ex)
                    {
                        // A failed backup is reported but does not stop the save below.
                        BackupSettingsFailed?.Invoke(ex);
                    }
                }
            }

            //Save settings
            try
            {
                // Serializer reports its own failures through the return value; this catch only
                // handles anything that escapes it.
                switch (_settingsFileType)
                {
                    case SettingsFileType.XML:
                        var saveObjectResult = new Serializer().SaveObjectToXml(settings, _settingsPath, _filename);
                        if (!saveObjectResult.Successful)
                            SaveSettingsFailed?.Invoke(saveObjectResult.Exception);
                        break;
                    case SettingsFileType.Binary:
                        var saveObjectResult2 = new Serializer().SaveObjectToBinary(settings, _settingsPath, _filename);
                        if (!saveObjectResult2.Successful)
                            SaveSettingsFailed?.Invoke(saveObjectResult2.Exception);
                        break;
                }
            }
            catch (Exception ex)
            {
                SaveSettingsFailed?.Invoke(ex);
            }
        }

        /// <summary>
        /// Export a settings file
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="exportFilename">Filename suggested in the save dialog. When empty, "Export-(date)" is used.</param>
        public void ExportSettings(T settings, string exportFilename = null)
        {
            // SaveFileDialog is a WinForms dialog, so this method must run on an STA UI thread.
            // With no suggested name, the default is built from the current time.
            SaveFileDialog dialog = new SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".bak",
                CheckPathExists = true,
                FileName = !string.IsNullOrWhiteSpace(exportFilename) ? exportFilename : $"Export-({DateTime.Now:dd-MM-yyyy_HH-mm})",
                Filter = "Backup files (*.bak)|*.bak",
                Title = "Export"
            };

            var result = dialog.ShowDialog();

            // Cancelling or closing the dialog returns without raising any callback.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = dialog.FileName;

                try
                {
                    // The export is written in the helper's own format even though the dialog uses
                    // a .bak extension. Only a helper configured with the same SettingsFileType
                    // can import it.
                    switch (_settingsFileType)
                    {
                        case SettingsFileType.XML:
                            var saveObjectResult = new Serializer().SaveObjectToXml(settings, Path.GetDirectoryName(fileName), Path.GetFileName(fileName));
                            if (!saveObjectResult.Successful)
                            {
                                ExportFailed?.Invoke(saveObjectResult.Exception);
                                // Returning here keeps ExportSuccess from being raised after a
                                // failure.
                                return;
                            }
                            break;
                        case SettingsFileType.Binary:
                            var saveObjectResult2 = new Serializer().SaveObjectToBinary(settings, Path.GetDirectoryName(fileName), Path.GetFileName(fileName));
                            if (!saveObjectResult2.Successful)
                            {
                                ExportFailed?.Invoke(saveObjectResult2.Exception);
                                return;
                            }
                            break;
                    }
                    ExportSuccess?.Invoke();
                }
                catch (Exception ex)
                {
                    ExportFailed?.Invoke(ex);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a .bak file and reads it in the configured format without touching
        /// the settings file; the caller must call SaveSettings to make the result current.
        /// Cancelling returns default(T) and raises no callback.
        /// </summary>
        public T ImportSettings()
        {
            var returnObject = default(T);

            OpenFileDialog dialog = new OpenFileDialog
            {
                AddExtension = true,
                DefaultExt = ".bak",
                CheckPathExists = true,
                Filter = "Backup files (*.bak)|*.bak",
                Title = "Import"
            };

            var result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = dialog.FileName;

                switch (_settingsFileType)
                {
                    case SettingsFileType.XML:
                        returnObject = new Deserializer().OpenFromXml<T>(Path.GetDirectoryName(fileName), out var parameter, DefaultSettings, Path.GetFileName(fileName));
                        if (!parameter.Successful)
                        {
                            ImportFailed?.Invoke(parameter.Exception);
                        }
                        else
                        {
                            ImportSuccess?.Invoke();
                        }
                        break;
                    case SettingsFileType.Binary:
                        returnObject = new Deserializer().OpenFromBinary<T>(Path.GetDirectoryName(fileName), out var parameter2, DefaultSettings, Path.GetFileName(fileName));
                        if (!parameter2.Successful)
                        {
                            ImportFailed?.Invoke(parameter2.Exception);
                        }
                        else
                        {
                            ImportSuccess?.Invoke();
                        }
                        break;
                }
            }

            return returnObject;
        }

        /// <summary>
        /// Deletes the oldest backup and rescans the folder, repeating until at most
        /// NumberOfSettingsBackups files remain; a limit of 10 with 12 files takes two passes.
        /// Files whose time could not be parsed have SettingsTime equal to DateTime.MinValue, so
        /// they are deleted first.
        /// </summary>
        private void CleanupBackupFiles()
        {
            if (NumberOfSettingsBackups == null) return;
            var files = LoadBackupSettings();

            while (files.Count > NumberOfSettingsBackups)
            {
                //Delete oldest first
                var f = files.OrderBy(x => x.SettingsTime).First();
                // If this delete throws, the exception reaches the catch in SaveSettings and is
                // reported as a backup failure.
                File.Delete(f.SettingsFullpath);

                files = LoadBackupSettings();
            }
        }
    }
}
