/*
 * Holds the read-only contents of one prompt dialog: texts, buttons, close behaviour and an
 * optional exception to show. The one- and two-button constructors wrap their buttons in an array
 * and forward to the main constructor with cancelOnBackButton false, so only the sequence
 * constructor can set it.
 */
using System;
using System.Collections.Generic;

namespace Game.Prompt
{
    public class Prompt
    {
        public string Message { get; }
        public string Title { get; }
        public string SubTitle { get; }
        public bool CanClose { get; }
        public bool CancelOnBackButton { get; }
        public ResultValue.PromptResult CloseResult { get; }
        public Exception Exception { get; }
        public IEnumerable<Button> Buttons { get; }

        public Prompt(Button button, Exception exception = null, string title = "", string subTitle = "", string message = "", bool canClose = false,  ResultValue.PromptResult closeResult = ResultValue.PromptResult.Cancel) : 
            this(new []{button}, exception, title , subTitle, message, canClose, closeResult, false)
        {

        }

        public Prompt(Button button1, Button button2, Exception exception = null, string title = "", string subTitle = "", string message = "", bool canClose = false,  ResultValue.PromptResult closeResult = ResultValue.PromptResult.Cancel) : 
            this(new []{button1, button2}, exception, title , subTitle, message, canClose, closeResult, false)
        {

        }
        /// <summary>
        /// Buttons is stored as given, so a lazy sequence such as the one from
        /// TaskProcessor.GetButtonList runs again on each enumeration. Text defaults are empty
        /// strings and CloseResult defaults to Cancel.
        /// </summary>
        public Prompt(IEnumerable<Button> buttons, Exception exception = null, string title = "", string subTitle = "", string message = "", bool canClose = false,  ResultValue.PromptResult closeResult = ResultValue.PromptResult.Cancel, bool cancelOnBackButton = false)
        {
            Exception = exception;
            Message = message;
            Title = title;
            SubTitle = subTitle;
            CanClose = canClose;
            CloseResult = closeResult;
            Buttons = buttons;
            CancelOnBackButton = cancelOnBackButton;
        }
    }
}
