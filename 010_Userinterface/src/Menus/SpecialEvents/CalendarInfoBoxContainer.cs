/*
 * Shows three info boxes stacked vertically at staggered horizontal offsets, fills each from one
 * of three text and image pairs in a summary params object, and fades and slides them in on
 * request. Init runs from the constructor and creates the boxes. SetContent and StartAnimation
 * then walk the box list and _posList together by index, so both lists must stay the same length.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Collections.Generic;
using System.Linq;

using Game.Data.MiniGameEvents.Common;
using Ixtarex.Engine;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.SpecialEvents
{
    public class CalendarInfoBoxContainer : ContainerControl
    {
        private List<CalenderItemInfoBox> _infoList;
        /// <summary>
        /// Resting X per box by index. Box 0 sits furthest right at 75 and box 2 sits flush at 0.
        /// </summary>
        private List<float> _posList = new List<float> { 75f, 35f, 0f };
        private List<Tween> _tweenList = new List<Tween>();

        public CalendarInfoBoxContainer() : base()
        {
            Init();
        }
        public void SetContent(Params data)
        {
            for (int i = 0; i < _infoList.Count(); i++)
            {
                // Only indices 0 to 2 have matching summary fields. Any further box would keep its
                // previous content.
                switch (i)
                {
                    case 0:
                        _infoList.ElementAt(i).SetContent(data.SummaryText1, data.SummaryImage1);
                        break;
                    case 1:
                        _infoList.ElementAt(i).SetContent(data.SummaryText2, data.SummaryImage2);
                        break;
                    case 2:
                        _infoList.ElementAt(i).SetContent(data.SummaryText3, data.SummaryImage3);
                        break;
                    default:
                        break;
                }
            }
        }

        public void StartAnimation()
        {
            // Clearing drops the references to tweens from an earlier call. It does not stop them,
            // so a repeated call starts new tweens alongside any still running.
            _tweenList.Clear();

            for (int i = 0; i < _infoList.Count(); i++)
            {
                CalenderItemInfoBox item = _infoList.ElementAt(i);
                item.Alpha = 0.00001f;
                // Each box starts 20 to the left of its resting X and eases back to it while
                // fading to full alpha. For example, box 1 goes from 15 to 35.
                item.X = _posList.ElementAt(i) - 20;
                // The delay argument 75 * i staggers the boxes, so box 2 starts 150 after box 0.
                _tweenList.Add(Tween.To(item, 420f, new TweenProperties(new { Alpha = 1f, X = _posList.ElementAt(i) }, 75 * i, Easing.Quartic.EaseOut)));
            }
        }

        private void Init()
        {
            _infoList = new List<CalenderItemInfoBox>();

            for (int i = 0; i < 3; i++)
            {
                CalenderItemInfoBox item = DisplayObject.Create<CalenderItemInfoBox>();
                item.X = _posList.ElementAt(i);
                // Boxes are spaced by their own height plus an 85 gap. Box 2 lands at 2 * (Height
                // + 85).
                item.Y = i * (item.Height + 85);

                AddChild(item);
                _infoList.Add(item);
            }
        }
    }
}
