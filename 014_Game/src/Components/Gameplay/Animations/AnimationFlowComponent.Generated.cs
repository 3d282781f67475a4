/*
 * Gives AnimationFlowComponent token-based access to six of its members through IFastAccess.
 * GetFastAccessToken turns a class-and-member key into a token tagged with its level. GetFastValue
 * and SetFastValue use that level to handle the slot here, or pass it to the base class with the
 * level lowered by one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
namespace Game.Components.Gameplay.Animations
{
	internal partial class AnimationFlowComponent 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the class type, so the lazily built map is
		/// created only once even when first calls race.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int>(6)
					{
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "clipList"), 1 },
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "_animationBinderComponent"), 2 },
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "_currentAnimIndex"), 3 },
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "OnFlowFinished"), 4 },
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "OnFlowStarted"), 5 },
						{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.Animations.AnimationFlowComponent", "_currentVisualSpeed"), 6 },
					};
			int result;
			// Unknown keys go to GetFastTokenAtLevel with the level raised by one. The value
			// methods lower it again by one on each base call.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
				return GetFastTokenAtLevel(fastTokenKey, level + 1);
				
			return result | (level << 24);
		}
		
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			
			switch (token)
			{
				case 1:
					this.clipList = (List<string>)value;
					break;
				case 2:
					this._animationBinderComponent = (global::Ixtarex.Engine.AnimationBinderComponent)value;
					break;
				case 3:
					// This is an unboxing cast, so a value that is not a boxed int throws
					// InvalidCastException.
					this._currentAnimIndex = (Int32)value;
					break;
				case 4:
					// Assigning an event from inside its class replaces the whole handler list
					// instead of adding to it.
					this.OnFlowFinished = (EventHandler<EventArgs>)value;
					break;
				case 5:
					this.OnFlowStarted = (EventHandler<EventArgs>)value;
					break;
				case 6:
					this._currentVisualSpeed = value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}
		
		
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			
			switch (token)
			{
				case 1:
					return clipList;
				case 2:
					return _animationBinderComponent;
				case 3:
					return _currentAnimIndex;
				case 4:
					return OnFlowFinished;
				case 5:
					return OnFlowStarted;
				case 6:
					return _currentVisualSpeed;
				default:
					throw new FastAccessException(token);
			}
		}
	}
}
