/*
 * Tests that SettingsHelper saves and reloads the Copy binaries excludes, and that exclude
 * patterns must match a whole file name. The first test uses the real Settings.config beside the
 * assembly, so it deletes that file before and after.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AssemblyVersionManager.Helper;
using Xunit;

namespace AssemblyVersionManager.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void SettingsHelper_GivesEmptyDefaultWithoutFile_AndReadsBackSavedCopyExcludes()
        {
            var programDir = Path.GetDirectoryName(typeof(SettingsHelper).Assembly.Location);
            var settingsFile = Path.Combine(programDir, "Settings.config");
            // Deleted first so LoadSettings finds no file and must return its default, with an
            // empty list.
            File.Delete(settingsFile);
            try
            {
                Assert.Empty(SettingsHelper.LoadSettings().CopyExcludes);

                SettingsHelper.SaveSettings(new VersionManagerSettings { CopyExcludes = new List<string> { "*.pdb", "*.config" } });

                Assert.Equal(new[] { "*.pdb", "*.config" }, SettingsHelper.LoadSettings().CopyExcludes);
            }
            finally
            {
                File.Delete(settingsFile);
            }
        }

        /// <summary>
        /// A file is excluded when any pattern matches, so an empty pattern list excludes nothing.
        /// </summary>
        private static bool IsExcluded(string fileName, params string[] copyExcludes)
        {
            // The same test as the copy loop of the main window.
            return copyExcludes.Any(x => Regex.IsMatch(fileName, x.ToWildCardToRegular()));
        }

        [Fact]
        public void CopyExcludes_MatchTheWholeFileName()
        {
            Assert.True(IsExcluded("A.pdb", "*.pdb"));
            // The pattern becomes ^.*\.pdb$, and the trailing $ rejects a name that only contains
            // .pdb.
            Assert.False(IsExcluded("A.pdb.txt", "*.pdb"));
            Assert.False(IsExcluded("A.dll", "*.pdb"));
            Assert.True(IsExcluded("Lib1.dll", "Lib?.dll"));
            Assert.False(IsExcluded("Lib.dll", "Lib?.dll"));
            Assert.False(IsExcluded("Lib12.dll", "Lib?.dll"));
            // Regex.Escape keeps the dot literal, so it does not match the x.
            Assert.False(IsExcluded("AxB", "A.B"));
        }
    }
}
