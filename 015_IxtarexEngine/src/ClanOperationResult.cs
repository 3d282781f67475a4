/*
 * Integer result codes for clan operations: 0 is Success, 1 a generic failure, 2 through 16
 * specific outcomes such as name checks or pending approval, and GameSpecific set apart at 1000.
 */
namespace Ixtarex.Engine
{
    public enum ClanOperationResult : int 
    {
        Success = 0,
        Failed = 1,

        FailedBadParams = 2,

        MaximumNumberOfClansAttained = 3,

        NotConnected = 4,

        NameTooShort = 5,

        BlankName = 6,

        ProfanityCheckFailed = 7,

        InvalidCategory = 8,

        SessionIsNull = 9,

        ServiceOrComponentIsNull = 10,

        TooManyReload = 11,

        ClanWithSameNameExists = 12,

        CannotKickSomeoneOfTheSameRankOrHigher = 13,

        MaximumNumberOfMembersAttained = 14,

        NotFound = 15,

        WaitingRequestApproval = 16,

        GameSpecific = 1000,
    }
}
