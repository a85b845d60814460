using System.Collections.Generic;

namespace AssemblyVersionManager
{
    /// <summary>
    /// Settings of the version manager, saved as XML by SettingsHelper.
    /// </summary>
    public class VersionManagerSettings
    {
        /// <summary>
        /// File name wildcard patterns (such as *.pdb) that Copy binaries skips.
        /// </summary>
        public List<string> CopyExcludes { get; set; } = new List<string>();
    }
}
