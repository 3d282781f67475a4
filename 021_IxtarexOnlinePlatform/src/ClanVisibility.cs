/*
 * Wraps a clan visibility string with implicit conversion to and from string. Equality and hashing
 * use the string, so ClanVisibility v = "owner" compares equal to Owner. Open, Owner, Member and
 * Restricted are the named values, and CreateClan falls back to Member.
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class ClanVisibility
    {
        [JsonProperty(PropertyName = "visibility")]
        public string Visibility { get; private set; }
        private ClanVisibility() { }
        private ClanVisibility(string visibility) => this.Visibility = visibility;

        public static implicit operator string(ClanVisibility clanVisibility) => clanVisibility.Visibility;
        public static implicit operator ClanVisibility(string clanVisibility) => new ClanVisibility(clanVisibility);
        public override string ToString() => Visibility;
        public static bool operator ==(ClanVisibility a, ClanVisibility b) => a?.Visibility == b?.Visibility;
        public static bool operator !=(ClanVisibility a, ClanVisibility b) => !(a == b);
        /// <summary>
        /// as yields null for objects of another type, and == then compares the visibility strings.
        /// </summary>
        public override bool Equals(object o) => o as ClanVisibility == this;
        public override int GetHashCode() => Visibility.GetHashCode();

        public static ClanVisibility Open = new ClanVisibility("open");
        public static ClanVisibility Owner = new ClanVisibility("owner");
        public static ClanVisibility Member = new ClanVisibility("member");
        public static ClanVisibility Restricted = new ClanVisibility("restricted");
    }
}
