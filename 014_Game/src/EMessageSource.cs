/*
 * Sources a message can come from, with fixed integer values 0 to 3.
 */
using Ixtarex.Aspects;

namespace Game
{
    public enum EMessageSource
    {
        Unknown = 0,
        CustomerCare = 1,
        HackerRedeem = 2,
        CRM = 3
    }
}
