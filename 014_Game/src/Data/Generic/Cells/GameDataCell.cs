/*
 * A text cell that resolves to a GameData record through the subclass's GetGameData, then caches
 * it. Data unwraps the record or gives null. SetValue clears the cache, so the next read resolves
 * again from the new text.
 */
using System;

using Game.Utils;


namespace Game.Data.Generic.Cells
{
    public abstract class GameDataCell<DataType> : BaseCell where DataType : class,IGameDataType
    {
        #region  Attributes

        GameData<DataType> _gameData = null;

        /// <summary>
        /// Tells "not looked up yet" apart from "looked up and found null".
        /// </summary>
        bool _cached = false;
        #endregion

        protected abstract GameData<DataType> GetGameData();

        #region Properties

        public GameData<DataType> GameData
        {
            get { return _GetGameData(); }
        }

        public DataType Data
        {
            get { return GameData?.Data; }
        }

        #endregion

        #region Constructors

        public GameDataCell() : this(String.Empty) { }

        public GameDataCell(string defaultValue) : base(defaultValue) { }

        public GameDataCell(GameDataCell<DataType> other) : base(other) { }

        #endregion

        #region Functions
        
        GameData<DataType> _GetGameData()
        {
            if (_cached)
            {
                return _gameData;
            }
            else
            {
                // The flag is set before the lookup. A null result, or a lookup that throws,
                // therefore leaves null cached until the next SetValue.
                _cached = true;

                if (_gameData == null)
                {
                    _gameData = GetGameData();
                }

                return _gameData;
            }
        }
        #endregion

        #region BaseCell Functions
        override public void SetValue(object v)
        {
            // Both fields are cleared before the text changes, so the old record is never returned
            // for the new value.
            _gameData = null;
            _cached = false;
            base.SetValue(v);
        }
        #endregion
    }
}
