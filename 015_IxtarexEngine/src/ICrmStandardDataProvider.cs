/*
 * Supplies a CrmStandardData instance through one read-only property.
 */
namespace Ixtarex.Engine
{
    public interface ICrmStandardDataProvider
    {
        CrmStandardData CrmStandardData { get; }
    }
}
