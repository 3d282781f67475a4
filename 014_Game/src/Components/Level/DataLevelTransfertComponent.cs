/*
 * Stores data to be passed between levels, one entry per recipient type; each DataToTransfert
 * subclass carries its payload plus the sender and receiver level names. A sender calls
 * AddDataToTransfert, and the receiver later calls GetDataForMe with its own type, which hands the
 * entry over and removes it, so each payload is taken at most once. FlushAllData drops every
 * pending entry.
 */
using Game.Utils;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;

namespace Game.Components.Level
{
    public class DataToTransfert
    {
        string _levelReceiverName;
        public string LevelReceiverName
        {
            get { return _levelReceiverName; }
        }
        string _levelSenderName;
        public string LevelSenderName
        {
            get { return _levelSenderName; }
        }

        public DataToTransfert(string LevelReceiverName, string LevelSenderName)
        {
            _levelReceiverName = LevelReceiverName;
            _levelSenderName = LevelSenderName;
        }
    }

    public class HudCommandToTransfert : DataToTransfert
    {
        public Utils.HUDCMDEventArgs hudCmd;

        public HudCommandToTransfert(string levelReceiverName, string levelSenderName, Utils.HUDCMDEventArgs HudCmd) : base(levelReceiverName, levelSenderName)
        {
            hudCmd = HudCmd;
        }

    }


    public class RacingDataTransfert : DataToTransfert
    {
        public Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig racingConfig;

        public RacingDataTransfert(string levelReceiverName, string levelSenderName, Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig racingConfig) : base(levelReceiverName, levelSenderName)
        {
            this.racingConfig = racingConfig;
        }
    }

    public class ShowRoomDataToTransfert : DataToTransfert
    {
        /// <summary>
        /// Starts empty, but the constructor always overwrites it with the passed id, null
        /// included.
        /// </summary>
        public string TokenCarId = string.Empty;

        public ShowRoomDataToTransfert(string levelReceiverName, string levelSenderName, string tokenCarId) : base(levelReceiverName, levelSenderName)
        {
            TokenCarId = tokenCarId;
        }
    }

    [KeepInHeadlessMode(false)]
    public class DataLevelTransfertComponent : Component
    {
        /// <summary>
        /// Holds at most one pending item per recipient type; a later add for the same type
        /// replaces the earlier one.
        /// </summary>
        Dictionary<Type, DataToTransfert> _listOfDataToTransfert;

        public DataLevelTransfertComponent()
        {
            _listOfDataToTransfert = new Dictionary<Type, DataToTransfert>();
        }

        public void AddDataToTransfert(Type recipientClass, DataToTransfert data)
        {
            // Removing first makes the Add below overwrite rather than throw on a duplicate key;
            // for example, adding twice for one type keeps only the second data.
            if (_listOfDataToTransfert.ContainsKey(recipientClass))
            {
                _listOfDataToTransfert.Remove(recipientClass);
            }
            _listOfDataToTransfert.Add(recipientClass, data);
        }

        public void FlushAllData()
        {
            _listOfDataToTransfert.Clear();
        }

        /// <summary>
        /// Returns true with the stored data when the type has an entry, then removes it, so a
        /// second call for the same type returns false and null.
        /// </summary>
        public bool GetDataForMe(Type recipientClass, out DataToTransfert dataToSend)
        {
            bool dataFind = false;
            dataToSend = null; ;

            if (_listOfDataToTransfert.ContainsKey(recipientClass))
            {
                dataFind = true;
                _listOfDataToTransfert.TryGetValue(recipientClass, out dataToSend);
                _listOfDataToTransfert.Remove(recipientClass);
            }

            return dataFind;
        }
    }
}
