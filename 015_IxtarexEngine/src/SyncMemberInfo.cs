/*
 * Pairs a field or property with its SyncAttribute; SyncInfo builds these and filters by the
 * attribute's settings.
 */
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class SyncMemberInfo
    {
        public readonly FieldOrPropertyInfo FieldOrProperty;
        public readonly SyncAttribute SyncAttribute;

        public SyncMemberInfo(FieldOrPropertyInfo fieldOrPropertyInfo, SyncAttribute syncAttribute)
        {
            FieldOrProperty = fieldOrPropertyInfo;
            this.SyncAttribute = syncAttribute;
        }
    }
}
