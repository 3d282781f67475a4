/*
 * Holds one tutorial notification step, keyed by TutorialStep. Owner exposes AssociatedTutorialID,
 * and Tutorial uses it to collect its dialogues. Every column is kept as the raw string or bool
 * from the table.
 */
using Game.Data.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Utils;
using System;

namespace Game.Data.Tutorial
{
    public class Notification : BaseData, GenericElement<string>
    {
        public string Id { get { return TutorialStep; } }
        public string Owner { get { return AssociatedTutorialID; } }
        public string ID { get { return TutorialStep; } }
        public string TutorialStep { get; set; } = string.Empty;
        public string AssociatedTutorialID { get; set; } = string.Empty;
        public bool HasFollowup { get; set; } = false;
        public string TypeID { get; set; } = string.Empty;
        public string CharacterID { get; set; } = string.Empty;
        public string Character3D { get; set; } = string.Empty;
        public string TitleID { get; set; } = string.Empty;
        public string BodyID { get; set; } = string.Empty;
        public string DialogueTextID { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string ImageID { get; set; } = string.Empty;
        /// <summary>
        /// Positions stay as strings here, and nothing in this class converts them to numbers.
        /// </summary>
        public string PosX { get; set; } = string.Empty;
        public string PosY { get; set; } = string.Empty;
        public bool EnableStringReplace { get; set; } = false;

        /// <summary>
        /// Parses TypeID again on each read and passes UNKNOWN as the fallback value to
        /// Helpers.ParseEnum.
        /// </summary>
        public TypeEnum Type => Helpers.ParseEnum(TypeID, TypeEnum.UNKNOWN);
        /// <summary>
        /// UNKNOWN is 0, so a default TypeEnum value equals UNKNOWN.
        /// </summary>
        public enum TypeEnum
        {
            UNKNOWN = 0,
            DebugMessage,
            DebugPopup,
            CharPrompt,
            SpeedControlHowTo,
            PanelPrompt,
            ActorChar,
            VideoPopup,
            VideoPopupLarge,
        }
        
    }
}
