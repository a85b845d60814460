/*
 * Holds an assembly version as dotted text and orders it numerically. Every comparison, equality
 * check and hash parses the text again through GetParts, so a change to Version shows at once. All
 * operators go through CompareTo, and null sorts below any version.
 */
using System;
using System.Linq;

namespace AssemblyVersionChecker.Model
{
    /// <summary>
    /// Dotted version of an assembly, compared numerically part by part (1.10.0.0 is above 1.9.0.0).
    /// A missing part counts as 0.
    /// </summary>
    [Serializable]
    public class ModuleVersion : IComparable<ModuleVersion>
    {
        public string Version { get; set; }

        public ModuleVersion()
        {
        }

        public ModuleVersion(string version)
        {
            Version = version;
        }

        private int[] GetParts()
        {
            // Empty parts are dropped, so "1..2" reads as 1.2, while a part that is not a number
            // makes int.Parse throw from any comparison.
            return (Version ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        public int CompareTo(ModuleVersion other)
        {
            if (other is null)
                return 1;
            var parts = GetParts();
            var otherParts = other.GetParts();
            for (var i = 0; i < Math.Max(parts.Length, otherParts.Length); i++)
            {
                var result = (i < parts.Length ? parts[i] : 0).CompareTo(i < otherParts.Length ? otherParts[i] : 0);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        public static bool operator ==(ModuleVersion left, ModuleVersion right)
        {
            return left is null ? right is null : left.CompareTo(right) == 0;
        }

        public static bool operator !=(ModuleVersion left, ModuleVersion right)
        {
            return !(left == right);
        }

        public static bool operator >(ModuleVersion left, ModuleVersion right)
        {
            // A null left is never greater, and CompareTo gives 1 for a null right.
            return !(left is null) && left.CompareTo(right) > 0;
        }

        public static bool operator <(ModuleVersion left, ModuleVersion right)
        {
            // Swapping the operands reuses the null rules of >.
            return right > left;
        }

        public override bool Equals(object obj)
        {
            return obj is ModuleVersion other && this == other;
        }

        public override int GetHashCode()
        {
            // Trailing zero parts are left out, as they do not change the comparison.
            return string.Join(".", GetParts().Reverse().SkipWhile(x => x == 0).Reverse()).GetHashCode();
        }

        public override string ToString()
        {
            return Version;
        }
    }
}
