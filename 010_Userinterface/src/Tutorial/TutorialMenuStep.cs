using Game.Tutorial;

namespace UserInterface.Tutorial
{
    /// <summary>
    /// Tutorial base class for Menu tutorial.
    /// Important: Please use only TutorialMenuStep when creating menu tutorial.
    /// This will guarantee a seamless flow of the steps, regardless of their nature. Do not use step class
    /// other than this as this will create issue for movie overlay step process.
    /// </summary>
    [Ixtarex.Engine.Component("Tutorial/MenuStep")]
    class TutorialMenuStep : TutorialSequence
    {
        #region Constructor

        public TutorialMenuStep() : base()
        {
            Initialize();
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            // Set in the constructor so every instance, including ones built by the component
            // system, gets the value.
            KeepInHeadless = false;
        }
        #endregion
    }
}
