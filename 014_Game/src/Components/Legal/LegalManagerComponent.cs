/*
 * Keeps the player's age and gender, chooses the regional rule sets and answers each policy query
 * by asking whether any chosen rule set returns true. OnCreate makes an empty rule list; OnUpdate
 * picks the rule sets once authentication reports a device country and the online layer is up, and
 * SetUserAge pushes the age into them. Age and gender are saved to the player profile: setting
 * UserAge or finding no remote birthdate flags a save, and OnUpdate performs it once a profile
 * component exists.
 */
using System;
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Components.PlayerProfile;

namespace Game.Components.Legal
{
    public class LegalManagerComponent : Component, IFastAccess
    {
        public event EventHandler OnAgeReset;
        public event EventHandler<AgeSetEventArgs> OnAgeSet;

        /// <summary>
        /// Set when age and gender should be written to the player profile; OnUpdate clears it
        /// after a successful write.
        /// </summary>
        private bool ShouldSaveUserInfo = false;
        /// <summary>
        /// Set once the profile holds the info, written by OnUpdate or found remotely in OnStart;
        /// OnStart skips its remote check while it is set.
        /// </summary>
        private bool DidSaveUserInfo = false;

        public int UserAge
        {
            get
            {
                return _userAge;
            }
            set
            {
                // Only ages 1 to 99 are kept, the range IsValidAge tests; 0 or 100 leave the age
                // and flags unchanged. The rule sets only receive ages through SetUserAge.
                if (value > 0 && value < 100)
                {
                    _userAge = value;
                    ShouldSaveUserInfo = true;
                    DidSaveUserInfo = false;
                }
            }
        }

        public class AgeSetEventArgs : EventArgs 
        {
            public int Age { get; private set; } = 0;
            public AgeSetEventArgs (int age)
            {
                Age = age;
            }
        }

        /// <summary>
        /// Global switch that makes IsForbiddenSocialFeatures and IsForbiddenSocialNetworks return
        /// true whatever the rule sets say.
        /// </summary>
        public static bool ForceDisableSocial { get; set;} = false;
        public static bool ForceDisableSNSConflictResolution {get;set;} = false;
        
        private CountriesInfo _countriesInfo;
        
        private int _userAge = 0;
        private string _gender = null;
        /// <summary>
        /// Clears age and gender through the fields, so no save is flagged, then pushes age 0 to
        /// the rule sets and online layer, raising OnAgeSet before OnAgeReset.
        /// </summary>
        public void Reset()
        {
            _userAge = 0;
            _gender = null;
            SetUserAge(0);
            OnAgeReset?.Invoke(this, new EventArgs());
        }

        public string Gender
        {
            get {return _gender;}
            set
            {
                // Only the exact lowercase strings male and female are accepted; null or any other
                // value keeps the current gender.
                if(value != null)
                {
                    if(value.Equals("male") || value.Equals("female"))
                    {
                        _gender = value;
                    }
                }
            }    
        }

        public delegate void ShowAgegateMenu();
        public ShowAgegateMenu OnShowAgeGateMenu;
        private IEnumerable<LegalBase> _legals;

        // OnStart is called after the object is added to the world
        public override void OnStart()
        {
            base.OnStart();
            // Looks at the remote profile only when nothing is saved or pending and the user is
            // signed in with an initialized profile.
            if (DidSaveUserInfo == false)
            {
                var fedId = World.GetAuthentication().FedId;
                if(fedId.IsValid && EngineOnlineDll.UserProFileInitialized && !ShouldSaveUserInfo)
                {
                    // Newlines and double quotes are trimmed from both ends, so a quoted null
                    // compares equal to null and, like an empty field, means no birthdate is
                    // stored yet.
                    string remoteBirthdate = EngineOnlineDll.GetProfileField("birthdate").Trim('\n', '"');
                    if (remoteBirthdate == "" || remoteBirthdate == "null")
                    {
                        ShouldSaveUserInfo = true;
                    }
                    else
                    {
                        DidSaveUserInfo = true;
                    }
                }
            }
        }

        protected override void OnCreate()
        {
            // The GameObject has been created and all the components were created (see OnCreate)
            base.OnCreate();
            // OnUpdate and the query methods use _legals without a null check, so they rely on
            // this list being set first.
            if (_legals == null)
            {
                _legals = new List<LegalBase>();
                _countriesInfo = new CountriesInfo();
            }
        }

        public override void OnUpdate()
        {
            // The game object is updated
            base.OnUpdate();

            var authentication = World.GetAuthentication();
            var fedId = authentication.FedId;
            if(fedId.IsValid && ShouldSaveUserInfo)
            {
                PlayerProfileComponent profileComponent = GameDll.World.GetProfileComponent<PlayerProfileComponent>(fedId);

                // Without a profile component the flags stay set and the save is retried on the
                // next update.
                if(profileComponent != null)
                {
                    profileComponent.SetAgeAndGender(UserAge,Gender,GameDll.World.CancellationToken);
                    ShouldSaveUserInfo = false;
                    DidSaveUserInfo = true;
                }
            }

            // Rule sets are chosen only while the list is empty and a device country is known; if
            // the country type matches no case the list stays empty and SetLegals runs again on
            // each update.
            bool hasFbAccountConnected = authentication != null && authentication.DeviceInfos != null && authentication.DeviceInfos.Country != null && !_legals.Any();
            hasFbAccountConnected = hasFbAccountConnected && EngineOnlineDll.GaiaIsInitialized;
            if (hasFbAccountConnected)
            {
                SetLegals();
            }
        }

        private void SetLegals()
        {
            List<LegalBase> legals = new List<LegalBase>();
            Game.Components.Settings.GreaseSettingsComponent greasySettingComponent = (Game.Components.Settings.GreaseSettingsComponent) GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
            // Saved values go straight into the fields, bypassing the UserAge range check and save
            // flag; a missing settings component gives age 0 and no gender.
            _userAge = greasySettingComponent?.SavedSettings?.UserAge ?? 0;
            _gender = greasySettingComponent?.SavedSettings?.Gender;
            string country = greasySettingComponent?.SavedSettings?.FirstLaunchCountryCode ?? "";
            // The country is fixed at first launch: when none is saved, the device country, or US
            // when unknown, is stored so later launches keep it even if the device country
            // changes.
            if(country.Equals(""))
            {
                country = World.GetAuthentication()?.DeviceInfos?.Country ?? "US";
                if(greasySettingComponent != null && greasySettingComponent.SavedSettings != null)
                {
                    greasySettingComponent.SavedSettings.FirstLaunchCountryCode = country;
                    greasySettingComponent.SaveToFile();
                }
            }


            switch(_countriesInfo.GetCountryType(country))
            {
                // Two rule sets are added here, so the access, push notification and social
                // network rules of ItalyDenmarkAndUK stack with the GDPR rules at the same age of
                // 16.
                case CountriesInfo.CountryType.IT_UK_DK:
                legals.Add(new ItalyDenmarkAndUK());
                legals.Add(new GDPR());
                break;

                case CountriesInfo.CountryType.COPPA:
                legals.Add(new Coppa());
                break;

                case CountriesInfo.CountryType.GDPR:
                legals.Add(new GDPR());
                break;

                case CountriesInfo.CountryType.RotW:
                legals.Add(new RotW());
                break;

                default: break;
            }

            _legals = new List<LegalBase>(legals);
            SetUserAge(_userAge);
        }

        /// <summary>
        /// Checks no range and does not change _userAge or the save flags; it only copies the age
        /// to each rule set and the online layer with the stored gender.
        /// </summary>
        public void SetUserAge(int age)
        {
            for (int i = 0; i < _legals.Count(); i++)
            {
                _legals.ElementAt(i).UserAge = age;
            }
            EngineOnlineDll.SetUserAgeAndGender(age,_gender);
            OnAgeSet?.Invoke (this, new AgeSetEventArgs(age));
        }

        public bool IsValidAge()
        {
            return UserAge > 0 && UserAge < 100;
        }

        /// <summary>
        /// Uses the passed age and the current device country rather than the saved first-launch
        /// country, ignoring the rule sets; an IT_UK_DK country with age 15 gives true, age 16
        /// false.
        /// </summary>
        public bool IsForbbidenAccessGame(int userAge)
        {
            string userCountry = World.GetAuthentication()?.DeviceInfos?.Country ?? "US";
            if(_countriesInfo.GetCountryType(userCountry) == CountriesInfo.CountryType.IT_UK_DK && userAge < 16)
            {
                return true;
            }
            return false;
        }

        public bool IsForbbidenAccessGame()
        {
            return _legals.Any(rule => rule.IsForbbidenAccessGame());
        }

        /// <summary>
        /// No rule set overrides this, so each repeats the same CRM query; with no rule sets the
        /// CRM is not asked and the answer is false.
        /// </summary>
        public bool IsDisPlayIAPLimitation()
        {
            return _legals.Any(rule => rule.IsDisPlayIAPLimitation());
        }

        public bool IsForbiddenOnlinePN()
        {
            return _legals.Any(rule => rule.IsForbiddenOnlinePN());
        }

        public bool IsForbiddenPersonalInfomation()
        {
            return _legals.Any(rule => rule.IsForbiddenPersonalInfomation());
        }

        public bool IsForbiddenAccessChat()
        {
            return _legals.Any(rule => rule.IsForbiddenAccessChat());
        }

        public bool IsForbiddenSocialFeatures()
        {
            if(ForceDisableSocial)
            {
                return true;
            }
            return _legals.Any(rule => rule.IsForbiddenSocialFeatures());
        }

        public bool IsForbiddenSocialNetworks()
        {
            if(ForceDisableSocial) 
            {
                return true;
            }
            return _legals.Any(rule => rule.IsForbiddenSocialNetworks());
        }

        public bool IsForbiddenQuestRequireSNS()
        {
            return _legals.Any(rule => rule.IsForbiddenQuestRequireSNS());
        }

        public bool IsAllowedSkipFreeQuests()
        {
            return _legals.Any(rule => rule.IsAllowedSkipFreeQuests());
        }

        public bool IsForbiddenEncouragingAddFriend()
        {
            return _legals.Any(rule => rule.IsForbiddenEncouragingAddFriend());
        }

        public bool IsForbiddenSocialTutorial()
        {
            return _legals.Any(rule => rule.IsForbiddenSocialTutorial());
        }

        public bool IsAllowedAICharactersForSocialMenu()
        {
            return _legals.Any(rule => rule.IsAllowedAICharactersForSocialMenu());
        }

        public bool IsAllowedSocialMissionWithAI()
        {
            return _legals.Any(rule => rule.IsAllowedSocialMissionWithAI());
        }

        public bool IsForbiddenSocialMissionsWithFriends()
        {
            return _legals.Any(rule => rule.IsForbiddenSocialMissionsWithFriends());
        }

        public bool IsForbiddenSNSOption()
        {
            return _legals.Any(rule => rule.IsForbiddenSNSOption());
        }

        public bool IsForbiddenShareButton()
        {
            return _legals.Any(rule => rule.IsForbiddenShareButton());
        }

        public bool IsForbiddenTrackingAge()
            {return _legals.Any(rule => rule.IsForbiddenTrackingAge());}

        public bool IsForbiddenSortTracking()
            {return _legals.Any(rule => rule.IsForbiddenSortTracking());}

        #region Aspects Members

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Level 0 is handled here, higher levels go to the base with the level lowered by one, and
        /// an unknown token throws FastAccessException. Tokens 10 and 11 go through the UserAge and
        /// Gender setters and their checks, while 6 and 7 write the fields directly.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) { if (level != 0) { base.SetFastValueAtLevel(token,level-1,value); return; } switch(token) {
            case 1: { OnAgeReset = (EventHandler)value; break; }
            case 2: { OnAgeSet = (EventHandler<AgeSetEventArgs>)value; break; }
            case 3: { _countriesInfo = (CountriesInfo)value; break; }
            case 4: { ShouldSaveUserInfo = (bool)value; break; }
            case 5: { DidSaveUserInfo = (bool)value; break; }
            case 6: { _userAge = (int)value; break; }
            case 7: { _gender = (string)value; break; }
            case 8: { OnShowAgeGateMenu = (ShowAgegateMenu)value; break; }
            case 9: { _legals = (IEnumerable<LegalBase>)value; break; }
            case 10: { UserAge = (int)value; break; }
            case 11: { Gender = (string)value; break; }
            default: throw new FastAccessException(token);
        } }

        object IFastAccess.GetFastValue(int token, int level) { if (level != 0) return base.GetFastValueAtLevel(token,level-1);  switch(token) {
            case 1: return OnAgeReset;
            case 2: return OnAgeSet;
            case 3: return _countriesInfo;
            case 4: return ShouldSaveUserInfo;
            case 5: return DidSaveUserInfo;
            case 6: return _userAge;
            case 7: return _gender;
            case 8: return OnShowAgeGateMenu;
            case 9: return _legals;
            case 10: return UserAge;
            case 11: return Gender;
            default: throw new FastAccessException(token);
        } }

        /// <summary>
        /// Builds the key table once under a lock. Keys found here get the level packed into bits
        /// 24 and up, so UserAge at level 2 gives 10 | 2&lt;&lt;24 = 33554442; other keys are
        /// resolved by Component one level deeper.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap==null) __FastAccessMap = new Dictionary<FastTokenKey,int>(11) {
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "OnAgeReset"), 1},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "OnAgeSet"), 2},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "_countriesInfo"), 3},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "ShouldSaveUserInfo"), 4},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "DidSaveUserInfo"), 5},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "_userAge"), 6},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "_gender"), 7},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "OnShowAgeGateMenu"), 8},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "_legals"), 9},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "UserAge"), 10},
            {new FastTokenKey("[Game.dll]Game.Components.Legal.LegalManagerComponent", "Gender"), 11}
        }; int v; if (!__FastAccessMap.TryGetValue(fastTokenKey,out v)) v = Component.GetFastTokenAtLevel(fastTokenKey,level+1); else v |= level<<24; return v; }

        #endregion
    }
}
