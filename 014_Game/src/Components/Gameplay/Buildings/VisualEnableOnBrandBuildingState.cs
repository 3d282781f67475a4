/*
 * Marks a child object to be shown only while its brand building's current state overlaps
 * ActiveInState. BrandBuildingComponent collects these at creation and sets their Enabled flag.
 * The IFastAccess members read and write ActiveInState under token 1 at level 0, and pass any
 * other level to the base class with the level reduced by one.
 */
namespace Game.Components.Gameplay.Buildings
{
    using Game.Components.Gameplay.Buildings;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;


    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualEnableOnBrandBuildingState : Component, IFastAccess
    {
        /// <summary>
        /// A flags mask. Default (0) never matches, because the AND with any state is zero.
        /// </summary>
        public BrandBuildingComponent.EBrandBuildingState ActiveInState { get; set; }

        #region IFast​Access Member
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);

            else switch (token)
                {
                    // Any token other than 1 at this level throws FastAccessException.
                    case 1: // Game.Components.Gameplay.Buildings.VisualEnableOnBrandBuildingState.ActiveInState
                        ActiveInState = (BrandBuildingComponent.EBrandBuildingState)value;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0)
                result = base.GetFastValueAtLevel(token, level - 1);
            
            else switch (token)
                {
                    case 1: // Game.Components.Gameplay.Buildings.VisualEnableOnBrandBuildingState.ActiveInState
                        result = ActiveInState;
                        break;
                    default:
                        throw new FastAccessException(token);
                }

            return result;
        }
        #endregion
    }
}
