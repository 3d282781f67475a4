/*
 * Shows a car's rank as a row of seven star bitmaps, dimmed or hidden according to the car's rank
 * limits, with one star optionally marked for an upgrade effect. The constructor lays the stars
 * out left-aligned. SetContent then sets each star's visibility and alpha, and for the upgrade
 * star it lazily builds a holder and loads a star feedback VFX that stays paused. StartStarAnim
 * plays that VFX and does nothing until a SetContent call has created it. CenterStars drops hidden
 * stars and re-centres the rest, and removal from the stage unloads the VFX.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.PlayerProfile;

namespace UserInterface.Components.Generic
{
	public class CarStarDisplay : ContainerControl
	{
		private List<BitmapBase> _starList;
		private VFX _starFeedbackVfx;
		private WorldDisplay _starFeedbackVfxHolder;
		private float _width;
		private float _height;
		/// <summary>
		/// Index of the star carrying the upgrade effect; stays -1 until SetContent picks one.
		/// </summary>
		private int _indexOfUpgradeStar = -1;

		public CarStarDisplay(float width, float height)
		{
			_width = width;
			_height = height;
			Init();
			RemovedFromStage += OnRemoved;
		}

		private void OnRemoved(object sender, System.EventArgs e)
		{
			DisplayObjectExtensions.UnloadVFX(this, ref _starFeedbackVfx);
			_starFeedbackVfx = null;
			_starFeedbackVfxHolder?.Dispose();
		}

		/// <summary>
		/// Rewinds the paused animation to time 0, runs it at normal speed and brightens the
		/// upgrade star; a non-null VFX means SetContent has already set _indexOfUpgradeStar to a
		/// valid index.
		/// </summary>
		public void StartStarAnim()
		{
			if (_starFeedbackVfx != null)
			{
				_starFeedbackVfx.GameObject.Enabled = true;

				_starFeedbackVfx.AnimatorComponent.FakeUpdate(0);
				_starFeedbackVfx.NeedsAdvance = true;
				_starFeedbackVfx.AnimatorComponent.TimeScale = 1;
				_starFeedbackVfx.AnimatorComponent.Time = 0;

				_starList[_indexOfUpgradeStar].Alpha = 1;
			}
		}

		public void SetContent(PlayerProgressionComponent.ICarInfo carInfo, bool isUpgrade = false, bool isHidden = true)
		{
			// Example: MaxRank 5, MinRank 1, Rank 2 gives stars 0-1 at full alpha, star 2 as the
			// upgrade star, stars 3-4 at 0.4 and stars 5-6 hidden.
			for (int i = 0; i < _starList.Count; i++)
			{
				if (i < carInfo.Data.MaxRank)
				{
					_starList[i].Visible = true;
					if (i < System.Math.Max(carInfo.Rank, carInfo.Data.MinRank))
					{
						_starList[i].Alpha = 1;
					}
					else 
					{
						// && binds tighter than ||, so this reads (isUpgrade, rank 0 and first
						// star) or (nonzero rank and star at the rank index); with a nonzero rank,
						// the next star is marked even when isUpgrade is false.
						if (isUpgrade && carInfo.Rank == 0 && i == 0 || carInfo.Rank != 0 && i == carInfo.Rank)
						{
							if (!isHidden)
							{
								_starList[i].Alpha = 0.7f;
							}
							else 
							{
								_starList[i].Alpha = 0.4f;
							}
							_indexOfUpgradeStar = i;
							// The holder and VFX are created once; later calls only re-add the
							// existing holder under whichever star is now the upgrade star.
							if (_starFeedbackVfxHolder == null)
							{
								_starFeedbackVfxHolder = new WorldDisplay();
								_starFeedbackVfxHolder.Name = "vfxHolder";
								_starFeedbackVfxHolder.MouseChildren = _starFeedbackVfxHolder.MouseEnabled = false;
								_starList[i].AddChild(_starFeedbackVfxHolder);
								_starFeedbackVfx = this.LoadVFX("3d/VFX/ui/UI_upgrade_Star_feedback_00.tx", VFXManager.ReleaseMode.Manual);
								_starFeedbackVfx.GameObject.Enabled = false;

								// A time scale of 0 with no looping keeps the effect frozen until
								// StartStarAnim runs it once.
								_starFeedbackVfx.AnimatorComponent.TimeScale = 0;
								_starFeedbackVfx.Loop = false;

								// Centres the effect on the star.
								_starFeedbackVfx.X = _starList[i].Width * 0.5f;
								_starFeedbackVfx.Y = _starList[i].Height * 0.5f;
								_starFeedbackVfxHolder.AddChild(_starFeedbackVfx);
							}
							else 
							{
								_starList[i].AddChild(_starFeedbackVfxHolder);
							}
						}
						else 
						{
							_starList[i].Alpha = 0.4f;
							if (!(_indexOfUpgradeStar == -1))
								_starList[_indexOfUpgradeStar].Tint(0xffffff, 1f);
						}
					}
				}
				else 
				{
					_starList[i].Visible = false;
				}
			}
		}

		private void Init()
		{
			AnchorBounds = new Rectangle(0, 0, _width, _height);
			var bgLayout = new HorizontalLayout
			{
				HAnchor = HorizontalAnchor.Left,
				VAnchor = VerticalAnchor.Center,
				HSpacing = 4,
				Container = this,
			};
			_starList = new List<BitmapBase>();
			// Seven stars are always built; SetContent hides those at or beyond MaxRank.
			for (int i = 0; i < 7; i++)
			{
				var imagee = new BitmapBase();
				imagee.Img = "Menus/assets/png/" + common.icon_star_white;
				imagee.Height = AnchorBounds.Height;
				// Copies the vertical scale produced by setting the height, so the star keeps its
				// proportions.
				imagee.ScaleX = imagee.ScaleY;
				_starList.Add(imagee);
				imagee.Alpha = 0.4f;
				AddChild(imagee);
			}
			bgLayout.UpdateLayout();
		} 

		public void CenterStars()
		{
			// Removed stars stay in _starList, so a later SetContent still sets their properties
			// even though they are no longer laid out.
			for (int i=0; i< _starList.Count; i++)
			{
				if (!_starList[i].Visible)
				{
					RemoveChild(_starList[i]);
				}
			}
			var bgLayout = new HorizontalLayout
			{
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Center,
				HSpacing = 4,
				Container = this,
			};
			bgLayout.UpdateLayout();
		}
	}
}
