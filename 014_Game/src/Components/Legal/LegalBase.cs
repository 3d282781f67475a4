/*
 * Defines the yes/no legal rules a region can apply, each answering false unless a subclass
 * overrides it. LegalManagerComponent holds one or more of these and treats a rule as in force
 * when any of them returns true. The one rule with real default logic asks the online CRM whether
 * the signed-in user has purchase limits.
 */
using EngineOnline.Engine;

namespace Game.Components.Legal
{
    abstract class LegalBase
    {
        /// <summary>
        /// Starts at 0, which is below every age threshold in the subclasses, so their rules answer
        /// true until the manager pushes an age.
        /// </summary>
        public int UserAge { get; set; } = 0;
        
        public virtual bool IsForbbidenAccessGame()
        {return false;}

        public virtual bool IsDisPlayIAPLimitation()
        {
            EngineOnline.OnlinePlatform.Credential userId = GameDll.World.GetAuthentication().FedId;
            // With no valid signed-in credential the CRM is not queried and no limitation is
            // shown.
            if (userId.IsValid)
            {
                GameCrmComponent gameCrmComponent = EngineOnline.Engine.CRMExtensions.GetCRM(GameDll.World).GetUserComponent<GameCrmComponent>(userId);
                return gameCrmComponent.HasIapLimitations();
            }
            return false;
        }

        public virtual bool IsForbiddenOnlinePN()
        {return false;}

        public virtual bool IsForbiddenPersonalInfomation()
        {return false;}

        public virtual bool IsForbiddenAccessChat()
        {return false;}

        public virtual bool IsForbiddenSocialFeatures()
        {return false;}

        public virtual bool IsForbiddenSocialNetworks()
        {return false;}

        public virtual bool IsForbiddenQuestRequireSNS()
        {return false;}

        public virtual bool IsAllowedSkipFreeQuests()
        {return false;}

        public virtual bool IsForbiddenEncouragingAddFriend()
        {return false;}

        public virtual bool IsForbiddenSocialTutorial()
        {return false;}

        public virtual bool IsAllowedAICharactersForSocialMenu()
        {return false;}

        public virtual bool IsAllowedSocialMissionWithAI()
        {return false;}

        public virtual bool IsForbiddenSocialMissionsWithFriends()
        {return false;}

        public virtual bool IsForbiddenSNSOption()
        {return false;}

        public virtual bool IsForbiddenShareButton()
            {return false;}

        public virtual bool IsForbiddenTrackingAge()
            {return false;}

        public virtual bool IsForbiddenSortTracking()
            {return false;}
    }

}
