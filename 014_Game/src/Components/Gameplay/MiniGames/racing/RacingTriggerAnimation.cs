/*
 * A track trigger that, when it fires, sets the clip of the AnimationBinderComponent on
 * AnimatedObject to ClipToPlay.
 */
using Ixtarex.Engine;

namespace Game.Components.Gameplay.MiniGames.racing
{
    class RacingTriggerAnimation: RacingTrigger
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            // TriggerOnce keeps AlreadyTriggered true after firing, so the clip is set at most
            // once unless the flag is cleared from outside.
            this.triggerType = TriggerCheckType.OnlyInProgressRange;
            TriggerOnce = true;
        }

        public GameObject AnimatedObject { get; set; } = null;
        public string ClipToPlay { get; set; } = string.Empty;
        public override bool CheckDistance()
        {
            var value = base.CheckDistance();
            if(value)
            {
                if (AnimatedObject != null && ClipToPlay != string.Empty)
                {
                    var animComp = AnimatedObject.GetComponent<AnimationBinderComponent>();
                    if (animComp != null)
                    {
                        animComp.CurrentClipName = ClipToPlay;
                    }
                }
            }

            return value;
        }

    }
}
