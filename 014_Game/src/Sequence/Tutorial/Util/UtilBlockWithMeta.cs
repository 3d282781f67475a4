/*
 * Base for utility blocks that let the editor pick a building and one of its tokens from game
 * data. BuildingData resolves BuildingName, GetTokens lists that building's tokens, and Token
 * picks the one named TokenName. The choice properties feed the editor lists and keep only entries
 * whose data scope is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Components.Gameplay.Buildings.Productions;
using Game.Data;
using Token = Game.Data.Token;
using Game.Sequence.Tutorial;
using Game.Tutorial;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Game.Sequence.Tutorial.Util
{
	public abstract class UtilBlockWithMeta : UtilBlock
	{
		[BlockProperty, Choice("buildings_choice"), DisplayName("02 - Meta : Building"), Category("002.Meta")]
		public string BuildingName { get; protected set; } = "Building";

		[Choice("tokens_choice"), BlockProperty, Category("002.Meta"), DisplayName("02 - Meta : Token")]
		public string TokenName { get; protected set; } = "Token";

		public IEnumerable<Token> GetTokens()
		{
			// A null list gives NoToken. An empty list is replaced by the assignable canvas tokens
			// only for a Canvas building; otherwise it stays empty.
			IEnumerable<Token> tokens = GetTokens(BuildingData);

			if (tokens == null)
				return NoToken;

			else if (!tokens.Any())
			{
				if (BuildingData.Type == Building.EType.Canvas)
				{
					tokens = CanvasComponent.GetAssignableTokens();
				}
			}

			return tokens;
		}

		public Dictionary<string, object> buildings_choice { get => GetBuildings().Where(b => b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id); }

		public Dictionary<string, object> tokens_choice { get => GetTokens().Where(b => b.IsDataScopeActive).ToDictionary(b => b.Id, b => (object)b.Id); }

		public Building BuildingData => GetBuildings(b => b.Id == BuildingName).FirstOrDefault();
		public Token Token => GetTokens().Where(t => t.Id == TokenName).FirstOrDefault();
	}
}
