/*
 * Exercises the SerializeHelper library on a small settings class, with each test in its own temp
 * folder. Serializer and Deserializer are checked for round trips, for the default on a missing
 * file and for failure on broken XML. AppSettingsHelper is checked for where backups go, how many
 * it keeps, and saving without an exception when folders are missing or unusable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SerializeHelper;
using Xunit;

namespace AssemblyVersionManager.Tests
{
    [Serializable]
    public class SampleSettings
    {
        public string Name { get; set; }
        public List<int> Values { get; set; }
    }

    public class SerializeHelperTests
    {
        private static readonly SampleSettings Sample = new SampleSettings { Name = "sample", Values = new List<int> { 1, 2 } };

        private static void AssertSample(SampleSettings actual, string name = "sample")
        {
            Assert.Equal(name, actual.Name);
            Assert.Equal(new[] { 1, 2 }, actual.Values);
        }

        [Fact]
        public void XmlBinaryAndByteArray_RoundTrip()
        {
            using (var temp = new TempFolder())
            {
                Assert.True(new Serializer().SaveObjectToXml(Sample, temp.Path, "sample.xml").Successful);
                AssertSample(new Deserializer().OpenFromXml<SampleSettings>(temp.Path, out var xmlResult, null, "sample.xml"));
                Assert.True(xmlResult.Successful);

                Assert.True(new Serializer().SaveObjectToBinary(Sample, temp.Path, "sample.bin").Successful);
                AssertSample(new Deserializer().OpenFromBinary<SampleSettings>(temp.Path, out var binaryResult, null, "sample.bin"));
                Assert.True(binaryResult.Successful);

                Assert.True(new Serializer().SaveObjectToByteArray(Sample, out var bytes).Successful);
                AssertSample(new Deserializer().OpenFromByteArray<SampleSettings>(bytes, out var bytesResult));
                Assert.True(bytesResult.Successful);
            }
        }

        [Fact]
        public void MissingFile_GivesDefault_AndWritesItOnlyWhenAsked()
        {
            using (var temp = new TempFolder())
            {
                // With no file, the supplied default comes back and the result still counts as
                // successful, but nothing is written.
                AssertSample(new Deserializer().OpenFromXml(temp.Path, out var result, Sample, "missing.xml"));
                Assert.True(result.Successful);
                Assert.False(File.Exists(Path.Combine(temp.Path, "missing.xml")));

                // The trailing true asks for the default to be saved, and the next line reads it
                // back with a null default to prove the file now exists.
                AssertSample(new Deserializer().OpenFromBinary(temp.Path, out _, Sample, "saved.bin", true));
                AssertSample(new Deserializer().OpenFromBinary<SampleSettings>(temp.Path, out _, null, "saved.bin"));
            }
        }

        [Fact]
        public void InvalidXml_IsNotSuccessful()
        {
            using (var temp = new TempFolder())
            {
                // Text that is not XML makes the load fail: it returns null rather than the
                // default and reports the exception in the result.
                File.WriteAllText(Path.Combine(temp.Path, "broken.xml"), "not xml");

                var settings = new Deserializer().OpenFromXml(temp.Path, out var result, Sample, "broken.xml");

                Assert.Null(settings);
                Assert.False(result.Successful);
                Assert.IsType<InvalidOperationException>(result.Exception);
            }
        }

        [Fact]
        public void AppSettingsHelper_BacksUpTheSettingsFileInItsFolder_AndDropsTheOldestBackups()
        {
            using (var temp = new TempFolder())
            {
                // Backups must be found in the settings folder, which the test could not show if
                // that folder were also the working directory.
                Assert.NotEqual(Path.GetFullPath(temp.Path), Path.GetFullPath(Environment.CurrentDirectory));
                // Two older backups with 14-digit time stamps. With a limit of two, the 2020 one
                // must be dropped once a new backup is added.
                File.WriteAllText(Path.Combine(temp.Path, "BackupTest-Backup-20200101000000.bak"), "oldest");
                File.WriteAllText(Path.Combine(temp.Path, "BackupTest-Backup-20210101000000.bak"), "older");
                var helper = new AppSettingsHelper<SampleSettings>(temp.Path, SettingsFileType.XML, "BackupTest.config")
                {
                    NumberOfSettingsBackups = 2
                };

                helper.SaveSettings(Sample);
                // The second save backs up the file written by the first, so the newest backup
                // holds Sample and the live file holds newer.
                helper.SaveSettings(new SampleSettings { Name = "newer", Values = new List<int> { 1, 2 } });

                var backups = helper.SettingsBackupFiles.OrderBy(x => x.SettingsTime).ToList();
                Assert.Equal(2, backups.Count);
                Assert.Equal("BackupTest-Backup-20210101000000.bak", backups[0].SettingsFileName);
                Assert.Matches(@"^BackupTest-Backup-\d{14}\.bak$", backups[1].SettingsFileName);
                AssertSample(helper.LoadSettings(backups[1]));
                AssertSample(helper.LoadSettings(), "newer");
            }
        }

        [Fact]
        public void AppSettingsHelper_StartsWithoutFolders_AndSavesWhenTheBackupOrTheSaveFailsWithNoHandler()
        {
            using (var temp = new TempFolder())
            {
                var settingsDir = Path.Combine(temp.Path, "settings");
                // Neither the settings folder nor the backup folder exists yet. The first save has
                // nothing to back up, so two saves leave one backup.
                var firstRun = new AppSettingsHelper<SampleSettings>(settingsDir, SettingsFileType.XML, null, Path.Combine(settingsDir, "backups"));
                firstRun.SaveSettings(Sample);
                firstRun.SaveSettings(Sample);
                Assert.Single(firstRun.SettingsBackupFiles);

                // A file at the backup path means the backup folder cannot be created, yet the
                // settings must still be saved.
                var backupPathIsAFile = Path.Combine(temp.Path, "backups.txt");
                File.WriteAllText(backupPathIsAFile, "");
                var failingBackup = new AppSettingsHelper<SampleSettings>(settingsDir, SettingsFileType.XML, null, backupPathIsAFile);
                failingBackup.SaveSettings(new SampleSettings { Name = "saved", Values = new List<int> { 1, 2 } });
                AssertSample(failingBackup.LoadSettings(), "saved");

                // A folder with the settings file name makes the write fail; the test passes as
                // long as SaveSettings does not throw.
                Directory.CreateDirectory(Path.Combine(settingsDir, "Folder.config"));
                new AppSettingsHelper<SampleSettings>(settingsDir, SettingsFileType.XML, "Folder.config").SaveSettings(Sample);
            }
        }
    }
}
