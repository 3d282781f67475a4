/*
 * Declares a class whose only member is a parameterless constructor, with no fields or other
 * members.
 */
#region Using directives
using Game.Utils;
using System.Collections.Concurrent;
using Game.Data;
using Game.Components.Graphics;
using System.Timers;

using Ixtarex.Util;
using Ixtarex.Engine;

#endregion

namespace Game.Components.Graphics._2D
{
	public class SpriteRegistrationData_cl
	{

		public SpriteRegistrationData_cl( )
		{
		}


	}

}
