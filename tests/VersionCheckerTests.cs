/*
 * Tests the version check from start to finish and ModuleVersion's ordering and null handling. The
 * first test copies four real assemblies and one non-managed file into a temporary bin folder. It
 * writes saved versions that are below, above, equal to and absent for those files, plus an entry
 * with no file. Then it checks each reported action, confirms and saves, and expects a second
 * check to report everything as OK.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AssemblyVersionChecker;
using AssemblyVersionChecker.Model;
using SerializeHelper;
using Xunit;

namespace AssemblyVersionManager.Tests
{
    public class VersionCheckerTests
    {
        private static AssemblyName CopyAssembly(Assembly assembly, string binDir)
        {
            File.Copy(assembly.Location, Path.Combine(binDir, Path.GetFileName(assembly.Location)));
            // The name is read from the original path, which holds the same file as the copy, and
            // supplies the name and version the assertions compare against.
            return AssemblyName.GetAssemblyName(assembly.Location);
        }

        [Fact]
        public void CheckAssemblyVersions_ReportsEachAction_AndSavedVersionsAreReadBack()
        {
            using (var temp = new TempFolder())
            {
                var binDir = temp.CreateSubfolder("bin");
                var projectDir = temp.CreateSubfolder("project");
                var upgraded = CopyAssembly(typeof(VersionChecker).Assembly, binDir);
                var downgraded = CopyAssembly(typeof(Serializer).Assembly, binDir);
                var unchanged = CopyAssembly(typeof(Assert).Assembly, binDir);
                var added = CopyAssembly(typeof(FactAttribute).Assembly, binDir);
                // The file has a .dll name but no managed content, and it must be left out of the
                // results without stopping the check.
                File.WriteAllText(Path.Combine(binDir, "Native.dll"), "not a managed library");
                new Serializer().SaveObjectToXml(new AssemblyVersions
                {
                    AssemblyInfos = new List<AssemblyInfo>
                    {
                        new AssemblyInfo { AssemblyName = upgraded.Name, VersionFromConfig = new ModuleVersion("0.0.0.1") },
                        new AssemblyInfo { AssemblyName = downgraded.Name, VersionFromConfig = new ModuleVersion("999.0.0.0") },
                        new AssemblyInfo { AssemblyName = unchanged.Name, VersionFromConfig = new ModuleVersion(unchanged.Version.ToString()) },
                        new AssemblyInfo { AssemblyName = "Removed.Library", VersionFromConfig = new ModuleVersion("1.0.0.0") }
                    }
                }, projectDir, "AssemblyInfo.xml");

                var checker = new VersionChecker(projectDir, "AssemblyInfo.xml");
                checker.CheckAssemblyVersions(binDir, out var infos);

                var actions = infos.ToDictionary(x => x.AssemblyName, x => x.Action);
                Assert.Equal(AssemblyActionType.UPGRADE, actions[upgraded.Name]);
                Assert.Equal(AssemblyActionType.DOWNGRADE, actions[downgraded.Name]);
                Assert.Equal(AssemblyActionType.OK, actions[unchanged.Name]);
                Assert.Equal(AssemblyActionType.ADD, actions[added.Name]);
                Assert.Equal(AssemblyActionType.REMOVE, actions["Removed.Library"]);
                // Four entries need confirmation (upgrade, downgrade, add and remove), and only
                // the unchanged one does not.
                Assert.Equal(4, infos.Count(x => x.NeedsConfirmation));
                Assert.DoesNotContain("Native", actions.Keys);

                // Confirm every change as the main window does, then save.
                infos.RemoveAll(x => x.Action == AssemblyActionType.REMOVE);
                // Copying the current version into the saved one is what makes each remaining
                // entry OK on the next check, and the removed entry was dropped first so it is not
                // written back.
                infos.ForEach(x => x.VersionFromConfig = x.CurrentVersion);
                checker.SaveAssemblyVersions(infos);

                // A new checker reads the file again, so the result does not rest on state held by
                // the first one.
                new VersionChecker(projectDir, "AssemblyInfo.xml").CheckAssemblyVersions(binDir, out var reread);
                // The removed library is gone and the non-managed file is still skipped, which
                // leaves four entries.
                Assert.Equal(4, reread.Count);
                Assert.All(reread, x => Assert.Equal(AssemblyActionType.OK, x.Action));
                Assert.Equal(upgraded.Version.ToString(), reread.Single(x => x.AssemblyName == upgraded.Name).VersionFromConfig.ToString());
            }
        }

        [Fact]
        public void ModuleVersion_ComparesNumericallyPartByPart()
        {
            // Compared as text, "1.10" would sort below "1.9", but compared numerically 10 beats
            // 9.
            Assert.True(new ModuleVersion("1.10.0.0") > new ModuleVersion("1.9.0.0"));
            Assert.True(new ModuleVersion("1.9.0.0") < new ModuleVersion("1.10.0.0"));
            Assert.False(new ModuleVersion("1.9.0.0") > new ModuleVersion("1.9.0.0"));
            Assert.True(new ModuleVersion("2.0.0.0") == new ModuleVersion("2.0.0.0"));
            Assert.True(new ModuleVersion("2.0.0.0") != new ModuleVersion("2.0.0.1"));
            Assert.Equal(new ModuleVersion("2.0.0.0").GetHashCode(), new ModuleVersion("2.0.0.0").GetHashCode());
            Assert.Equal("1.10.0.0", new ModuleVersion("1.10.0.0").ToString());
        }

        [Fact]
        public void ModuleVersion_EqualityIsNullSafe()
        {
            ModuleVersion missing = null;
            // With both sides null, == takes its left-is-null branch and returns true without
            // calling CompareTo.
            Assert.True(missing == null);
            // A null right reaches CompareTo, which returns 1, so == is false.
            Assert.False(new ModuleVersion("1.0.0.0") == missing);
            Assert.True(missing != new ModuleVersion("1.0.0.0"));
            // Equals fails its type pattern on null before == is ever reached.
            Assert.False(new ModuleVersion("1.0.0.0").Equals(null));
        }
    }
}
