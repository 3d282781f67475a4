/*
 * A string list cell of message ids with a cursor. NextIndex moves the cursor forward and wraps
 * around. MessageID reads the id under the cursor, and Message localizes it through LocString.
 */
using System;

using Game.Utils;


namespace Game.Data.Generic.Cells
{
    public class MultiStringCell : StringArrayCell
    {
        #region Attributes

        private int _messageIdx = 0;

        #endregion

        #region Properties

        public int Index
        {
            // Wraps the stored cursor, so it stays in range even if the list shrank after a new
            // SetValue. For example, cursor 4 with 3 ids gives 1. An empty list gives 0.
            get { return (Count > 0 ? (_messageIdx % Count) : 0); }
        }

        public string MessageID
        {
            // An empty list gives an empty id.
            get { return Index < Count ? Array[Index] : String.Empty; }
        }

        public string Message
        {
            get { return MessageID.LocString(); }
        }

        #endregion

        #region Constructors

        public MultiStringCell()
        { }

        public MultiStringCell(string defaultValue)
            : base(defaultValue)
        { }

        public MultiStringCell(MultiStringCell other)
            : base(other)
        {
        }

        #endregion

        #region Functions

        public string GetMessageIDFromIndex(int index)
        {
            // An index at or past Count gives an empty id. Only that upper bound is checked here.
            return index < Count ? Array[index] : String.Empty;
        }

        public string GetMessageFromIndex(int index)
        {
            return GetMessageIDFromIndex(index).LocString();
        }

        public void NextIndex()
        {
            if (Count > 0)
            {
                // With 3 ids the cursor steps 0, 1, 2, then back to 0. An empty list leaves it
                // unchanged.
                _messageIdx = (_messageIdx + 1) % Count;
            }
        }

        public string GetNextMessageID()
        {
            // Moves forward before reading. Starting from 0, the first call returns the id at
            // index 1.
            NextIndex(); 
            return MessageID;
        }

        public string GetNextMessage()
        {
            NextIndex();
            return Message;
        }

        #endregion

        #region Object Functions

        public override string ToString()
        {
            return string.Format("{0} : [{1}/{2}] '{3}'", GetType().Name, Index, Count, Message);
        }

        #endregion
    }
}
