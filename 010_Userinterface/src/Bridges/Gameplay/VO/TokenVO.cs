/*
 * Plain data holders for tokens shown in the UI; TokenDetailVO adds a price range and owner data.
 * Only IsDragAction is computed, reading the attached action and giving false when there is none.
 */
using Game.Components.Gameplay.Utils;
using System;
using Game;

namespace UserInterface.Bridges.Gameplay.VO
{
	public class TokenVO : VariableObject
	{
		public InteractableComponent.IAction Action { get; set; }

		public bool IsDragAction
		{
			get => Action?.IsDraggable ?? false;
		}

        public string Id { get; set; }
        public string Icon { get; set; }
		public string Name { get; set; }
		public string Desc { get; set; }
        /// <summary>
        /// Locked and UnlockLevel are independent fields; nothing here derives one from the other.
        /// </summary>
        public bool Locked = false;
        public int UnlockLevel = 0;
		public int QuantityAvailable = 0; //If token is not tool, how many is available?
        public bool IsTool = false;
        public int QuantityProduced = 0; //If token is tool, how many will produce it?
    }

	public class TokenDetailVO : TokenVO
	{
		public float MinPrice { get; set; }
        public float MaxPrice { get; set; }
        public float DefaultPrice { get; set; }
        public string Description { get; set; }
        public string BuildingOwnerID { get; set; }
    }
}
