/*
 * Shows one token reward as an icon fitted into a fixed 200 by 200 slot and carries tooltip data
 * for it. The constructor builds the slot and the bitmap child, so SetContent can run right after
 * construction. Each SetContent call swaps the image, refits it and replaces the tooltip.
 * IFastAccess exposes the bitmap and the tooltip data by keys 1 and 2, and unknown names are
 * forwarded to ContainerControl one level up.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Components.Info;
using UserInterface.Controls;
namespace UserInterface.Menus.EventMenu
{
    public class TokenProgReward : ContainerControl, IToolTippable, IFastAccess
    {
        /// <summary>
        /// Set only by SetContent or fast-access key 2, so it stays null until the first
        /// SetContent.
        /// </summary>
        public IToolTipData TooltipData { get; private set; }

        private BitmapBase _tokenImage;
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public TokenProgReward()
        {
            Init();
        }

        /// <summary>
        /// The icon is fitted while keeping its aspect ratio: wider in proportion than the slot, it is
        /// scaled to the slot width; otherwise it is scaled to the slot height. For example, a 400 by
        /// 100 image gets Width 200 and both scales 0.5.
        /// </summary>
        public void SetContent(Game.Utils.TokenTables.ITokenTableEntry data)
        {
            _tokenImage.Img = data.Token.ProductionWheelIcon;
            // Cross-multiplying compares the two aspect ratios without dividing, so a zero height
            // raises no division error. An exact tie takes the else branch: a 100 by 100 image
            // gets Height 200 and both scales 2.
            if (_tokenImage.Width * AnchorBounds.Height > _tokenImage.Height * AnchorBounds.Width)
            {
                _tokenImage.Width = AnchorBounds.Width;
                _tokenImage.ScaleY = _tokenImage.ScaleX;
            }
            else
            {
                _tokenImage.Height = AnchorBounds.Height;
                _tokenImage.ScaleX = _tokenImage.ScaleY;
            }

            // Each call builds a new tooltip from the same token as the icon, with its description
            // shown, replacing the previous one.
            TooltipData = new TokenToolTipData(data.Token)
            {
                ShowDesc = true
            };
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 200, 200);
            _tokenImage = new BitmapBase();
            AddChild(_tokenImage);
            // Hits land on this control, which holds TooltipData, rather than on the bitmap child.
            MouseChildren = false;
        }

        void IFastAccess.SetFastValue(int fastTokenKey, int level, object value)
        {
            if (level > 0) { SetFastValueAtLevel(fastTokenKey, level - 1, value); return; }
            switch (fastTokenKey)
            {
                case 1:
                    _tokenImage = (BitmapBase)value;
                    break;
                case 2:
                    TooltipData = (IToolTipData)value;
                    break;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        object IFastAccess.GetFastValue(int fastTokenKey, int level)
        {
            if (level > 0) return GetFastValueAtLevel(fastTokenKey, level - 1);
            switch (fastTokenKey)
            {
                case 1:
                    return _tokenImage;
                case 2:
                    return TooltipData;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int __GetFastTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.EventMenu.TokenProgReward";
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2)
                {
                    [new FastTokenKey(typeKey, "_tokenImage")] = 1,
                    [new FastTokenKey(typeKey, "TooltipData")] = 2
                };
            }
            int index;
            // Same packing as the other fast-access types: "TooltipData" at level 1 gives 2 | (1
            // << 24) = 16777218.
            if (__FastAccessMap.TryGetValue(fastTokenKey, out index))
                return index | (level << 24);
            return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
    }
}
