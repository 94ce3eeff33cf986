/*
 * A value type that reports one firmware's name, result, version, date and error message. Equality
 * compares all five fields, and the hash code and operators are consistent with it.
 */
using System;

namespace IXVEVO
{
    public struct FirmwareInfo : IEquatable<FirmwareInfo>
    {
        public string name;
        public HPFI_RESULT result;
        public Version version;
        public DateTime date;
        public string errorMsg;

        public bool Equals(FirmwareInfo other)
        {
            // Strings are compared by value, and System.Version's == operator compares version
            // numbers, so two separate Version objects for 1.2 are equal.
            return this.name == other.name && this.result == other.result && this.version == other.version && this.date == other.date && this.errorMsg == other.errorMsg;
        }

        /// <summary>
        /// The exact-type check rejects null and boxed values of any other type before the unboxing
        /// cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Deal with the default equality checks
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            // Call the strongly-typed Equals
            return Equals((FirmwareInfo)obj);
        }

        /// <summary>
        /// XORs the field hashes, with 0 for null references, so equal values give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // Only use the fields which take part in equality check
            return (this.name == null ? 0 : this.name.GetHashCode()) ^ this.result.GetHashCode() ^ (this.version == null ? 0 : this.version.GetHashCode()) ^ this.date.GetHashCode() ^ (this.errorMsg == null ? 0 : this.errorMsg.GetHashCode());
        }

        public static bool operator ==(FirmwareInfo fi1, FirmwareInfo fi2)
        {
            return fi1.Equals(fi2);
        }

        public static bool operator !=(FirmwareInfo fi1, FirmwareInfo fi2)
        {
            return !fi1.Equals(fi2);
        }
    }
}
