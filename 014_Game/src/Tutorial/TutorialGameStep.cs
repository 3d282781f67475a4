/*
 * A tutorial sequence registered as "Tutorial/GameStep" that records its GameObject as Owner and
 * makes sure that object has a BuildingInteractionEventsComponent. On creation with Disabled set,
 * it only logs a warning, shown on screen outside headless worlds, and skips base creation.
 * Otherwise it adds the events component and continues the TutorialSequence creation. Both
 * constructors set KeepInHeadless to false.
 */
using Ixtarex.Sequences;
using Game.Tutorial.Menu;
using Game.Components;
using Game.Menus.Debug;
using Ixtarex.Engine;
using Game.Data;
using Ixtarex.Aspects;

namespace Game.Tutorial
{
    [Scriptable]
    [Component("Tutorial/GameStep", false)]
    public class TutorialGameStep : TutorialSequence, IFastAccess
    {
        [Scriptable]
        public GameObject Owner { get; private set; }

        public TutorialGameStep(string tutorial, string sequencePath, string componentName)
        {
            SetName(componentName, false);
            Tutorial = tutorial;
            SequencePath = sequencePath;
            Initialize();
        }

        public TutorialGameStep()
            : base()
        {
            Initialize();
        }

        private void Initialize()
        {
            KeepInHeadless = false;
        }

        public override void OnStart()
        {
            // Base start runs first, and then the events component is added if absent. A step that
            // was disabled at creation, and so skipped the add in OnCreate, still gets one here.
            base.OnStart();
            if (GameObject.GetComponent<BuildingInteractionEventsComponent>() == null)
            {
                GameObject.AddComponent<BuildingInteractionEventsComponent>();
            }
        }

        protected override void OnCreate()
        {
            // Assigned before the Disabled check, so Owner is set even when the rest of creation
            // is skipped.
            Owner = GameObject;

            if (base.Disabled)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Warning,
              "Tutorials are disabled for this scene. Possible cause include : missing .seq file and TutorialUtilsComponent not found in " + TutorialComponent.UtilsPath,
              !World.Headless);
            }
            else
            {
                if (GameObject.GetComponent<BuildingInteractionEventsComponent>() == null)
                {
                    GameObject.AddComponent<BuildingInteractionEventsComponent>();
                }
                base.OnCreate();
            }
        }
    }
}
