/*
 * Lets a livery thumbnail be dragged. Grab moves the icon into another container at the same
 * on-screen spot and doubles its scale. Move keeps it under the finger. Release returns it to the
 * container it was in when wrapped, at 0,0 and scale 1.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.CarCenter
{
	public class GrabbableLivery
	{
		public ImageSprite Icon { get; private set; }

		public LiveryView Livery { get; private set; }

		public DisplayObjectContainer Parent { get; private set; }

		public Vector2 IconOrigin { get; private set; }

		public Vector2 TouchOrigin { get; private set; }

		public GrabbableLivery(ImageSprite icon, LiveryView livery)
		{
			this.Icon = icon;
			this.Livery = livery;
			this.Parent = icon.Parent;
		}

		public void Grab(DisplayObjectContainer newParent, Vector2 touchStagePos)
		{
			// Both origins are stored in newParent's space, which is also Icon.Parent while Move
			// runs.
			Vector2 v = this.Parent.LocalToGlobal(new Vector2(this.Icon.X, this.Icon.Y));
			this.IconOrigin = newParent.GlobalToLocal(v);
			this.TouchOrigin = newParent.GlobalToLocal(this.Icon.Stage.LocalToGlobal(touchStagePos));
			this.Icon.Parent.RemoveChild(this.Icon);
			newParent.AddChild(this.Icon);
			this.Icon.X = this.IconOrigin.X;
			this.Icon.Y = this.IconOrigin.Y;
			this.Icon.ScaleX = 2f;
			this.Icon.ScaleY = 2f;
		}

		public void Release()
		{
			this.Icon.Parent.RemoveChild(this.Icon);
			this.Parent.AddChild(this.Icon);
			this.Icon.X = 0f;
			this.Icon.Y = 0f;
			this.Icon.ScaleX = 1f;
			this.Icon.ScaleY = 1f;
		}

		public void Move(Vector2 touchStagePos)
		{
			// The touch's offset from where it started is added to the icon's start. IconOrigin
			// (100,50), TouchOrigin (120,60) and a touch now at (150,90) give (130,80).
			Vector2 v = this.Icon.Parent.GlobalToLocal(this.Icon.Stage.LocalToGlobal(touchStagePos)) - this.TouchOrigin;
			this.Icon.X = this.IconOrigin.X + v.X;
			this.Icon.Y = this.IconOrigin.Y + v.Y;
		}
	}
}
