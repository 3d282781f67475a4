/*
 * Adds no behavior of its own: it registers CinematicComponent's full playback logic under a
 * separate component entry.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.Debugging;
using Ixtarex.Engine.Helpers;
using Ixtarex.Util;
using Ixtarex.Templates;
using System.ComponentModel;
using Ixtarex.Sequences;
using Ixtarex.Audio;

namespace Ixtarex.Engine
{
	[Component("Sub Cinematuc", true, null, null)]
	public class SubCinematicComponent : CinematicComponent
	{
	}
}
