/*
 * Reflects over a type once to find members tagged with SyncAttribute and methods tagged with
 * RemoteAttribute, then derives flags from them. The constructor builds the member list first and
 * then the RPC table keyed by a hash of each method name. It then sets SyncDelta when any member
 * is Reliable, and UseDirtyCache when members exist and none uses StreamCompare. The three
 * filtering properties re-run their Where over SyncMembers on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class SyncInfo
    {
        public readonly bool SyncDelta;
        public readonly bool UseDirtyCache;
        public readonly List<SyncMemberInfo> SyncMembers;
        public readonly IReadOnlyDictionary<int, RPCInfo> RPCs;

        #region Public properties
        /// <summary>
        /// True with at least one RPC or synced member; Enabled is appended only when other synced
        /// members exist, so it never makes this true alone.
        /// </summary>
        public bool NeedNetworkId => RPCs.Count > 0 || SyncMembers.Count > 0;
        public bool Synchronizable => SyncMembers.Count > 0;

        public IEnumerable<SyncMemberInfo> SyncByPropertyChanged => SyncMembers.Where(info => info.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.PropertyChanged);
        public IEnumerable<SyncMemberInfo> SyncByNotification => SyncMembers.Where(info => info.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.NotifySet);
        public IEnumerable<SyncMemberInfo> SyncManually => SyncMembers.Where(info => info.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.Manual);
        #endregion Public properties

        #region Constructors
        public SyncInfo(Type type)
        {
            SyncMembers = GenerateSyncMemberInfo(type);
            RPCs = GenerateRPCInfo(type);

            // set flags
            SyncDelta = SyncMembers.Any(x => x.SyncAttribute.Reliable);
            // The count check matters because Any over an empty list is false, so its negation
            // alone would turn UseDirtyCache on for a type with no synced members.
            UseDirtyCache = SyncMembers.Count > 0 && !SyncMembers.Any(x => x.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.StreamCompare);
        }

        #endregion Constructors

        #region Private methods
        private static Dictionary<int, RPCInfo> GenerateRPCInfo(Type type)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var dict  = new Dictionary<int, RPCInfo>();

            // Attributes are looked up with inherit true, so an override without its own
            // RemoteAttribute still counts when a base declaration has one.
            type.GetMethodInfos(flags)
                .Where(methodInfo => methodInfo.GetCustomAttributes(typeof(RemoteAttribute), true).Any())
                .Select(methodInfo => new RPCInfo(methodInfo, methodInfo.GetCustomAttributes(typeof(RemoteAttribute), true).FirstOrDefault() as RemoteAttribute))
                .ForEach(x =>
                    {
                        RPCInfo existing;
                        var hash = HashSum.ComputeHash(x.MethodInfo.Name);
                        // One entry per name hash, keyed by the hash value cast to int. A later
                        // method replaces the stored one when the stored method's declaring type
                        // is the same as, or a base of, the new one's, so derived declarations
                        // win. Otherwise the first one seen stays. Different names with equal
                        // hashes fall under the same rule.
                        if (!dict.TryGetValue((int)hash.Value, out existing) || existing.MethodInfo.DeclaringType.IsAssignableFrom(x.MethodInfo.DeclaringType))
                        {
                            dict[(int)hash.Value] = x;
                        }
                    });
            return dict;
        }

		private static List<SyncMemberInfo> GenerateSyncMemberInfo(Type type)
		{
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
			var fieldOrProperties = type.GetFieldsOrProperties(flags).ToList();

            // Inherit is false here, unlike for RPCs, so only attributes declared directly on the
            // member count.
            var syncMembers = fieldOrProperties
					        .Where(fieldOrProperty => fieldOrProperty.MemberInfo.GetCustomAttributes(typeof(SyncAttribute), false).Any())
					        .Select(fieldOrProperty => new SyncMemberInfo(fieldOrProperty, fieldOrProperty.MemberInfo.GetCustomAttributes(typeof(SyncAttribute), false).FirstOrDefault() as SyncAttribute)).ToList();
			if (syncMembers.Count > 0)
			{
				// When any member is synced, the Enabled member is appended last with fixed
				// settings and Manual dirty mode. First throws InvalidOperationException if the
				// type has no member named Enabled.
				syncMembers.Add(new SyncMemberInfo(fieldOrProperties.First(x => x.Name == "Enabled"), new SyncAttribute(false, true, -1, SyncAttribute.DirtyAttributeMode.Manual)));
			}
			return syncMembers;
		}

        #endregion Private methods
    }
}
