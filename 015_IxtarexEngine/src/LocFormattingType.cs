/*
 * Lists the ways a localized value can be formatted; Smart is 0 and thus the default.
 */
namespace Ixtarex.Engine
{
    public enum LocFormattingType
    {
        Smart       = 0,
        LocId       = 1,
        Number      = 2,
        Real        = 3,
        Date        = 4,
        Time        = 5,
        DateTime    = 6
    }
}
