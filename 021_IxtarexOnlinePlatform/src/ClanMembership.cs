/*
 * Wraps a clan membership string so it can be passed as ClanMembership or as string
 * interchangeably, with Open and OwnerApproved as the named values. Equality compares the strings,
 * so any instance made from "open" equals Open, and two nulls compare equal.
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class ClanMembership
    {
        /// <summary>
        /// The attribute lets Json.NET set the private setter and map the value under the name
        /// "membership".
        /// </summary>
        [JsonProperty(PropertyName = "membership")]
        public string Membership { get; private set; }
        private ClanMembership() { }
        private ClanMembership(string membership) => this.Membership = membership;

        public static implicit operator string(ClanMembership clanMembership) => clanMembership.Membership;
        public static implicit operator ClanMembership(string clanMembership) => new ClanMembership(clanMembership);
        public override string ToString() => Membership;
        public static bool operator ==(ClanMembership a, ClanMembership b) => a?.Membership == b?.Membership;
        public static bool operator !=(ClanMembership a, ClanMembership b) => !(a == b);
        public override bool Equals(object o) => o as ClanMembership == this;
        public override int GetHashCode() => Membership.GetHashCode();

        public static ClanMembership Open = new ClanMembership("open");
        public static ClanMembership OwnerApproved = new ClanMembership("owner_approved");
    }
}
