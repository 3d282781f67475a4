/*
 * A container that splits its height among IAPTokenRow children in proportion to each row's
 * Weight. When first added to the stage, it sets up a "content" container and a hidden translucent
 * "visualBounds" rectangle, creating each only if no child of that name already exists. It also
 * binds a centered VerticalLayout to content. Setting NbRow fills content with rows. Resizing, or
 * any row's weight change, recomputes row sizes and reruns the layout.
 */
using System;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;



namespace UserInterface.Popups.IAPBundlePopup.Component
{
	public class IAPTokenBox : ContainerControl, IFastAccess
	{

		/// <summary>
		/// The count is applied only when Content exists and is still empty. Otherwise the value is
		/// stored without adding or removing rows.
		/// </summary>
		public int NbRow { get { return _nbRow;} set { _nbRow = value; UpdateRow();} }
		public float BoxWidth { get { return _width; } set { _width = value; Resize(_width, _height); } }
		public float BoxHeight { get { return _height; } set { _height = value; Resize(_width, _height); } }

		private VerticalLayout _rowLayout;
		private RectangleSprite _visualBounds;
		private ContainerControl _content;

		/// <summary>
		/// These look children up by name on each access, so a preexisting child with that name is
		/// used rather than the private fields.
		/// </summary>
		private RectangleSprite VisualBounds { get { return GetChildByName("visualBounds") as RectangleSprite; } }
		private ContainerControl Content { get { return GetChildByName("content") as ContainerControl; } }

		public Boolean ShowBounds { get { return VisualBounds?.Visible ?? false; } set { if (VisualBounds != null) VisualBounds.Visible = value; } }

		private Int32 _nbRow = 0;
		private float _width;
		private float _height;

		public IAPTokenBox()
		{
			// Each handler unsubscribes itself when it runs, so it fires at most once.
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}


		private void Destroy(object sender, EventArgs e)
		{			
			RemovedFromStage -= Destroy;
		}


		private void OnRowAdded(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
		{
			AlignChildren();
		}

		private void Init(object sender, EventArgs e)
		{
			AddedToStage -= Init;

			// Falls back to a 100x100 area so the cached width and height and the child bounds get
			// a usable size.
			if (!AnchorBounds.IsValid)
			{
				AnchorBounds = new Rectangle(0, 0, 100, 100);
			}

			_width = AnchorBounds.Width;
			_height = AnchorBounds.Height;

			if (GetChildByName("content") == null)
			{
				_content = new ContainerControl();
				_content.Name = "content";
				_content.AnchorBounds = AnchorBounds;
				AddChild(_content);
			}

			Content.AnchorBounds = AnchorBounds;

			_rowLayout = new VerticalLayout();
			_rowLayout.HAnchor = HorizontalAnchor.Center;
			_rowLayout.VAnchor = VerticalAnchor.MIDDLE;
			_rowLayout.Container = Content;
			


			if (GetChildByName("visualBounds") == null)
			{
				_visualBounds = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
				_visualBounds.Name = "visualBounds";
				_visualBounds.Alpha = 0.3f;
				_visualBounds.MouseChildren = _visualBounds.MouseEnabled  = false;
				_visualBounds.Visible = false;
				AddChild(_visualBounds);
			}

			VisualBounds.Width = AnchorBounds.Width;
			VisualBounds.Height = AnchorBounds.Height;
			AlignChildren();
		}

		private void Resize(float width, float height)
		{
			AnchorBounds = new Rectangle(0, 0, width, height);
			if (Content != null)
			{
				Content.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
			}

			if (VisualBounds != null)
			{
				VisualBounds.Width = AnchorBounds.Width;
				VisualBounds.Height = AnchorBounds.Height;
			}
			AlignChildren();
		}

		private void AlignChildren()
		{
			if (Content == null)
				return;

			// Rows get heights proportional to their share of the total weight. For example,
			// weights 1 and 3 with a content height of 200 give heights of 50 and 150.
			float rowWeightTotal = 0;	
			for(int i = 0; i < Content.NumChildren; i++)
			{				
				if (Content.GetChildAt(i) is IAPTokenRow row)
				{
					rowWeightTotal += row.Weight;
				}
			}	

			for(int i = 0; i < Content.NumChildren; i++)
			{
				if (Content.GetChildAt(i) is IAPTokenRow row)
				{
					row.BoxWidth = Content.AnchorBounds.Width;
					row.BoxHeight = (row.Weight / rowWeightTotal) * Content.AnchorBounds.Height;					
				}
			}
			
			_rowLayout.UpdateLayout();		
		}

		private void UpdateRow()
		{			

			if (Content == null)
				return;

			//if content has children, it means we are already done
			if (Content.NumChildren > 0) return;

			//recreate
			Content.RemoveAllChildren();
			
			for (int i = 0; i < _nbRow; i++)
			{
				IAPTokenRow row = new IAPTokenRow();
				row.Name = string.Format("Row{0}",i);
				// Any later weight change on a row triggers a full re-split of all rows' heights.
				row.OnWeightChange += AlignChildren;
				Content.AddChild(row);
			}

			AlignChildren();
		}
	}
}
