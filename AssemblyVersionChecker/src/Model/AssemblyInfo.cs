using System;
using System.Xml.Serialization;

namespace AssemblyVersionChecker.Model
{
    [Serializable]
    public class AssemblyInfo
    {
        public string AssemblyName { get; set; }
        public ModuleVersion VersionFromConfig { get; set; }
        public string AssemblyPath { get; set; }
        [XmlIgnore]
        public ModuleVersion CurrentVersion { get; set; }
        [XmlIgnore]
        public bool IsSavedVersion
        {
            get
            {
                if (VersionFromConfig is null)
                    return false;
                if (CurrentVersion is null)
                    return false;

                return CurrentVersion.CompareTo(VersionFromConfig) == 0;

            }
        }
        [XmlIgnore]
        public bool IsMissing => CurrentVersion == null;

        [XmlIgnore]
        public AssemblyActionType Action
        {
            get
            {
                if (!(CurrentVersion is null) && VersionFromConfig is null)
                    return AssemblyActionType.ADD;
                if (CurrentVersion is null && !(VersionFromConfig is null))
                    return AssemblyActionType.REMOVE;
                if (CurrentVersion == VersionFromConfig)
                    return AssemblyActionType.OK;
                if (CurrentVersion > VersionFromConfig)
                    return AssemblyActionType.UPGRADE;
                if (CurrentVersion < VersionFromConfig)
                    return AssemblyActionType.DOWNGRADE;
                return AssemblyActionType.CHECKNOTPERFORMED;

            }
        }
        [XmlIgnore]
        public bool NeedsConfirmation
        {
            get
            {
                if (!(CurrentVersion is null) && VersionFromConfig is null)
                    return true;
                if (CurrentVersion is null && !(VersionFromConfig is null))
                    return true;
                if (CurrentVersion == VersionFromConfig)
                    return false;

                return true;

            }
        }
    }
}
