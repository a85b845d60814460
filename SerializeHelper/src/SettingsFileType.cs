/*
 * Selects how AppSettingsHelper stores settings: XmlSerializer for XML, BinaryFormatter for
 * Binary.
 */
namespace SerializeHelper
{
    public enum SettingsFileType
    {
        XML,
        Binary
    }
}
