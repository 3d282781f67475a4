/*
 * Plain data that a prompt is built from: its texts, its buttons and flags that control closing.
 * Every field is public and mutable.
 */
using System;
using System.Collections.Generic;

namespace UserInterface.Prompts
{
    public class PromptData
    {
        public struct ButtonData
        {
            public string name;
            public string img;
            public bool hasAnimation;
            public Action callback;
            public float textMargin;

            /// <summary>
            /// Because ButtonData is a struct, the expression new ButtonData() does not run this
            /// constructor. That form leaves hasAnimation false and the strings null, while new
            /// ButtonData(true) sets hasAnimation to true and both strings to empty.
            /// </summary>
            public ButtonData(bool hasAnim = true)
            {
                hasAnimation = hasAnim;
                callback = null;
                img = string.Empty;
                name = string.Empty;
                textMargin = 0;
            }
        }

        public string title;
        public string subtitle;
        public string desc;
        public PromptType promptType;
        public Action onClose;
        public Action onCancel;

        /// <summary>
        /// Starts empty, so a prompt shows no buttons unless entries are added.
        /// </summary>
        public List<ButtonData> buttons = new List<ButtonData>();
        public bool showCloseButton = true;
        public bool closeButtonHasAnim = true;
        /// <summary>
        /// AlertPrompt passes this to Click for every button, so false keeps the prompt open after
        /// any button press.
        /// </summary>
        public bool callHideOnButtonClick = true;

        //Adding boolean flag to close the notification display depending on the nature of the use case
        public bool closeOnBackButton = true;
        public bool cancelOnBackButton = false;
    }
}
