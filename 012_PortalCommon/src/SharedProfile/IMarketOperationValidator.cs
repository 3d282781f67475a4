/*
 * Declares a single check that reports whether a market operation is valid.
 */
namespace Portal.Common.SharedProfile
{
    public interface IMarketOperationValidator
    {
        bool IsValid(MarketOperation operation);
    }
}
