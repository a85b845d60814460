/*
 * Wraps the list of assembly records as the root object that VersionChecker loads and saves.
 */
using System.Collections.Generic;

namespace AssemblyVersionChecker.Model
{
    public class AssemblyVersions
    {
        public List<AssemblyInfo> AssemblyInfos { get; set; }
    }
}
