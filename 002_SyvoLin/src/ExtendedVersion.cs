/*
 * Holds a version of exactly five non-negative integer parts and parses it from dotted text.
 * Versions are ordered through Util.CompareFivePartVersion, and the operators compare all five
 * parts.
 */
using System.Globalization;

namespace SyvoLin.Tools
{
    /// <summary>
    /// A five-part version, a.b.c.d.e.
    /// </summary>
    public class ExtendedVersion
    {
        private readonly int[] parts;

        public ExtendedVersion(int part1, int part2, int part3, int part4, int part5)
        {
            parts = new int[] { part1, part2, part3, part4, part5 };
        }

        public static bool TryParse(string text, out ExtendedVersion version)
        {
            version = null;
            string[] chunks = (text ?? string.Empty).Split('.');
            if (chunks.Length != 5)
            {
                return false;
            }
            int[] values = new int[5];
            for (int i = 0; i < 5; i++)
            {
                if (!int.TryParse(chunks[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            version = new ExtendedVersion(values[0], values[1], values[2], values[3], values[4]);
            return true;
        }

        /// <summary>
        /// Compares the first maxParts parts, as Util.CompareFivePartVersion does.
        /// </summary>
        public static int Compare(ExtendedVersion x, ExtendedVersion y, int maxParts)
        {
            return Util.CompareFivePartVersion(x.parts, y.parts, maxParts);
        }

        public static bool operator <(ExtendedVersion x, ExtendedVersion y)
        {
            return Compare(x, y, 5) < 0;
        }

        public static bool operator >(ExtendedVersion x, ExtendedVersion y)
        {
            return Compare(x, y, 5) > 0;
        }

        public override string ToString()
        {
            // Parts print without padding, so "01.2.3.4.5" parses and prints back as "1.2.3.4.5".
            return string.Join(".", parts);
        }
    }
}
