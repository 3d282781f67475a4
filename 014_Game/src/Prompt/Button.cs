/*
 * Describes one prompt button as immutable data: the text key it shows, the PromptResult it
 * reports, a Green or Red style and whether it animates. Static factories build the common
 * buttons.
 */
using Game.Utils;
using Game.Utils.TokenTables;
using System;

namespace Game.Prompt
{
    public class Button
    {
        public enum ButtonType { Green, Red };
        public string Text { get; }
        public ButtonType Type { get; }
        public bool Animate { get; }
        public ResultValue.PromptResult Result { get; }
        public Button(
            string text, 
            ResultValue.PromptResult result = ResultValue.PromptResult.Accept, 
            ButtonType type = ButtonType.Green, 
            bool animate = true)
        {
            Text = text;
            Type = type;
            Animate = animate;
            Result = result;
        }

        /// <summary>
        /// Each factory sets only the text key and the result, so every one of them is Green and
        /// animated. Call the constructor directly for a Red or static button.
        /// </summary>
        public static Button Cancel() => new Button("menu.CANCEL", ResultValue.PromptResult.Cancel);
        public static Button Retry() => new Button("menu.RETRY_BUTTON", ResultValue.PromptResult.Retry);
        public static Button Accept() => new Button("menu.OK", ResultValue.PromptResult.Accept);
        public static Button Close() => new Button("menu.CLOSE", ResultValue.PromptResult.Close);
        public static Button Upgrade() => new Button("menu.UPGRADE_BUTTON", ResultValue.PromptResult.Upgrade);
    }
    
}
