/*
 * A level check block that reuses the inventory token check, with the token fixed to the player's
 * primary level token and its own label and required-level field.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Utils;
using Game.Data;
using Game.Tutorial;
using Game.Menus.Debug;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay;
using Game.Data.Tutorial;
using Game.Components.PlayerProfile;
using Game.Data.Economy;
using Game.Components;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlockAttribute("Is", "Tutorial/Tycoon/Player")]
    public class PlayerLevelBlock : InventoryContentBlock
    {

        /// <summary>
        /// These members hide rather than override the base ones of the same names; code in
        /// InventoryContentBlock, including its Run, reads the base TokenName and TokenValue, while
        /// Text here reads these.
        /// </summary>
        public Dictionary<string, object> tokens_choice => GetTokens().OrderBy(b => b.Id).ToDictionary(b => b.Id, b => b.Id as object);

        [DisplayName("Token")]
        [Category("002.Meta")]
        [BlockPropertyAttribute]
        public string TokenName => Data.Token.PrimaryLevelToken.Id;

        [Category("002.Meta")]
        [BlockPropertyAttribute()]
        [DisplayName("Required level")]
        public int TokenValue { get; protected set; } = 0;

        public override string Text => tokens_choice.ContainsValue(this.TokenName) ? string.Format("Player is level {0}", this.TokenValue) : this.GetType().Name;

    }
}
