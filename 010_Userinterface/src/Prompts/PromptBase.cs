/*
 * Base class for prompts. Show stores the given PromptData in a property that only this class can
 * set, and Hide unloads the prompt's images and then tells PromptClose listeners. Subclasses
 * override both methods and call the base versions.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Managers;
using UserInterface.Utilities;

namespace UserInterface.Prompts
{
    public class PromptBase : Sprite
    {
        public delegate void OnPromptClose();
        public OnPromptClose PromptClose;
        public RootManager Root { get; set; }
        public PromptData data { get; private set; }

        public PromptBase() : base()
        {
        }

        public virtual void Show(PromptData data)
        {
            this.data = data;
        }

        public virtual void Hide()
        {
            MenuUtils.UnloadImages(this);
            // The null-conditional call does nothing when no listener is attached.
            PromptClose?.Invoke();
        }
    }
}
