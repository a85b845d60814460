/*
 * Compares the DLLs in a binaries folder against assembly versions kept in a settings file. The
 * constructor loads the saved records once, handing the loader an empty list object as well.
 * CheckAssemblyVersions then writes each found DLL's version into the matching loaded record, or
 * appends a new record, and hands back that same list. SaveAssemblyVersions writes a given list
 * back to the combined settings path. Calls are expected in that order: construct, check, then
 * save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AssemblyVersionChecker.Model;
using SerializeHelper;

namespace AssemblyVersionChecker
{
    public class VersionChecker
    {
        private readonly string _pathToSettingsFile;
        private readonly string _projectDir;
        private readonly string _fileName;
        private readonly AssemblyVersions _assemblyVersions;
        public VersionChecker(string projectDir, string fileName)
        {
            // Only SaveAssemblyVersions uses this combined path; loading takes the directory and
            // file name separately.
            _pathToSettingsFile = Path.Combine(projectDir, fileName);
            _projectDir = projectDir;
            _fileName = fileName;
            if (_pathToSettingsFile != null)
            {
                _assemblyVersions = new Deserializer().OpenFromXml(_projectDir, out _, new AssemblyVersions()
                {
                    AssemblyInfos = new List<AssemblyInfo>()
                }, _fileName, false);
            }
        }

        public void CheckAssemblyVersions(string pathToBinaries, out List<AssemblyInfo> assemblyInfos)
        {
            // This is the loaded list itself, so the loop changes the checker's own records. If
            // loading gave null, the Add calls below do nothing and null is returned.
            var infos = _assemblyVersions?.AssemblyInfos;
            // Only the top folder is searched; DLLs in subfolders are ignored.
            foreach (var assemblyPath in Directory.GetFiles(pathToBinaries, "*.dll", SearchOption.TopDirectoryOnly))
            {
                // A native library has no assembly name; it is skipped.
                AssemblyName assembly = null;
                try
                {
                    // Reads the name and version from metadata without loading the assembly for
                    // execution.
                    assembly = AssemblyName.GetAssemblyName(assemblyPath);
                }
                catch (BadImageFormatException)
                {
                }
                if (assembly != null)
                {
                    if (infos != null && infos.Any())
                    {
                        // Names are matched with case-sensitive Equals, and the first matching
                        // record wins; its stored AssemblyPath is left as loaded.
                        var existingModule = infos?.FirstOrDefault(x => x.AssemblyName != null && x.AssemblyName.Equals(assembly.Name));
                        if (existingModule != null)
                        {
                            // Only CurrentVersion is set, so VersionFromConfig keeps its saved
                            // value and AssemblyInfo.Action compares the two.
                            existingModule.CurrentVersion = new ModuleVersion(assembly.Version?.ToString());
                        }
                        else
                        {
                            // A new record has no VersionFromConfig, so its Action is ADD.
                            infos?.Add(new AssemblyInfo()
                            {
                                AssemblyName = assembly.Name,
                                AssemblyPath = assemblyPath,
                                CurrentVersion = new ModuleVersion(assembly.Version.ToString())
                            });


                        }
                    }
                    else
                    {
                        // Reached when the loaded list is empty or null.
                        infos?.Add(new AssemblyInfo()
                        {
                            AssemblyName = assembly.Name,
                            AssemblyPath = assemblyPath,
                            CurrentVersion = new ModuleVersion(assembly.Version.ToString())
                        });
                    }

                }


            }

            // Saved records with no matching DLL keep a null CurrentVersion, so their Action is
            // REMOVE.
            assemblyInfos = infos;
        }

        public void SaveAssemblyVersions(List<AssemblyInfo> assemblyInfos)
        {
            var assembliesToSave = new AssemblyVersions { AssemblyInfos = assemblyInfos };
            new Serializer().SaveObjectToXml(assembliesToSave, Path.GetDirectoryName(_pathToSettingsFile), Path.GetFileName(_pathToSettingsFile));
        }
    }

    /// <summary>
    /// AssemblyInfo.Action returns these values. For example, current 2.0 against a saved 1.5 gives
    /// UPGRADE.
    /// </summary>
    public enum AssemblyActionType
    {
        CHECKNOTPERFORMED = 0,
        OK = 1,
        ADD = 2,
        REMOVE = 3,
        UPGRADE = 4,
        DOWNGRADE = 5
    }
}
