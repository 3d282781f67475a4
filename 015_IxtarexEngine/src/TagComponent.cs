/*
 * Base for marker components whose Ignore flag lets an object opt out of tagging.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixtarex.Engine
{
	public abstract class TagComponent : Component
	{
		public bool Ignore { get; protected set; }
	}
}
