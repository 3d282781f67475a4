/*
 * Wraps a clan type string with two-way implicit string conversion and string-based equality.
 * Group and Clan are the named values, and any other string converts into a new instance
 * unchanged.
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class ClanType
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; private set; }
        private ClanType() { }
        private ClanType(string type) => this.Type = type;

        public static implicit operator string(ClanType clanType) => clanType.Type;
        public static implicit operator ClanType(string clanType) => new ClanType(clanType);
        public override string ToString() => Type;
        /// <summary>
        /// The null-conditional access makes == null-safe, because a null instance contributes a
        /// null string.
        /// </summary>
        public static bool operator ==(ClanType a, ClanType b) => a?.Type == b?.Type;
        public static bool operator !=(ClanType a, ClanType b) => !(a == b);
        public override bool Equals(object o) => o as ClanType == this;
        public override int GetHashCode() => Type.GetHashCode();

        public static ClanType Group = new ClanType("group");
        public static ClanType Clan = new ClanType("clan");
    }
}
