/*
 * Builds a horizontal row of token displays in which each item gets an equal share of the row
 * width. Setup waits until the row is added to the stage. Init then creates or reuses children
 * named "content" and "visualBounds", attaches a centered horizontal layout to the content, and
 * fills it with placeholder tokens. Later size changes go through Resize, which splits the width
 * across the current displays. Setting the weight raises OnWeightChange so an owner can recompute
 * sizes, and fields and properties can also be reached by token through IFastAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using UserInterface.Managers;
using UserInterface.Utilities;
namespace UserInterface.Popups.IAPBundlePopup.Component
{
    /// <summary>
    /// Contains multiple tokens with their amounts.
    /// Can be used to inform amount of tokens obtained/spent as reward/cost
    /// Has a weight to be able to calculate its size based on how many other rows exist
    /// </summary>
    public class IAPTokenRow : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Raised with no arguments whenever Weight is set, even when the new value equals the old
        /// one.
        /// </summary>
        public delegate void WeightChange();

        public WeightChange OnWeightChange;

        /// <summary>
        /// Placeholder pairs of token and amount, rebuilt by UpdateFakeData; the displays are
        /// created from this list.
        /// </summary>
        private List<RecipeToken> _fakeData = new List<RecipeToken>();
        private float _width;
        private float _height;
        private float _weight = 1;
        /// <summary>
        /// Number of placeholder displays; the default of 3 is the same count that Init sets.
        /// </summary>
        private int _fakeItems = 3;
        private bool _isInit = false;
        private ContainerControl _content;
        private HorizontalLayout _itemLayout;
        private RectangleSprite _visualBounds;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Setting either dimension calls Resize with both stored values. Before the content child
        /// exists, Resize returns early, but the setter has already stored the new value in the
        /// field.
        /// </summary>
        public float BoxWidth
        {
            get => _width;
            set
            {
                _width = value;
                Resize(_width, _height);
            }
        }
        public float BoxHeight
        {
            get => _height;
            set
            {
                _height = value;
                Resize(_width, _height);
            }
        }

        public float Weight
        {
            get => _weight;
            set
            {
                _weight = value;
                OnWeightChange?.Invoke();
            }
        }

        /// <summary>
        /// Setting this rebuilds all placeholder displays at once and discards the current children
        /// of the content container.
        /// </summary>
        public int FakeItems
        {
            get => _fakeItems;
            set
            {
                _fakeItems = value;
                UpdateFakeData();
            }
        }

        /// <summary>
        /// Reads false, and ignores writes, while no child named visualBounds exists.
        /// </summary>
        public bool ShowBounds
        {
            get => VisualBounds?.Visible ?? false;
            set
            {
                if (VisualBounds != null)
                {
                    VisualBounds.Visible = value;
                }
            }
        }

        /// <summary>
        /// Both are looked up by child name on each access instead of being read from the private
        /// fields, so children with these names are found even when Init did not create them.
        /// </summary>
        private RectangleSprite VisualBounds => GetChildByName("visualBounds") as RectangleSprite;
        private ContainerControl Content => GetChildByName("content") as ContainerControl;

        /// <summary>
        /// Init needs the row to be on the stage, so it is deferred to the AddedToStage event.
        /// </summary>
        public IAPTokenRow()
        {
            AddedToStage += Init;
        }

        /// <summary>
        /// Applies a new size to the row, its content container, the debug bounds and every token
        /// display, then reflows the layout. Nothing changes until a content child exists. Each
        /// display gets an equal width: a width of 600 with three children gives each one 200 by
        /// the row height.
        /// </summary>
        public void Resize(float width, float height)
        {
            if (Content == null)
            {
                return;
            }
            _width = width;
            _height = height;
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            for (int i = 0; i < Content.NumChildren; ++i)
            {
                var tokenDisplay = Content.GetChildAt(i) as IAPTokenDisplay;
                // Resize all items based on their width
                tokenDisplay.Resize(width / Content.NumChildren, _height);
            }

            // The content is typed as ContainerControl, and this pattern match applies the bounds
            // only when it is also a Control.
            if (Content is Control control)
            {
                control.AnchorBounds = AnchorBounds;
            }

            VisualBounds.Width = _width;
            VisualBounds.Height = _height;

            // Reflowing after the resize lets the centered layout place the displays using their
            // new sizes.
            _itemLayout.UpdateLayout();
        }

        public void SetContent()
        {

        }

        /// <summary>
        /// Unsubscribes itself first, so adding the row to the stage again does not repeat the
        /// setup.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
			AddedToStage -= Init;

            // Uses a default of 500 by 500 when no valid bounds were set before the row reached
            // the stage.
            if (!AnchorBounds.IsValid)
            {
                AnchorBounds = new Rectangle(0, 0, 500, 500);
            }

            // Reuses an existing child named content if there is one, and creates and names a new
            // container only when none is found.
            if (Content == null)
            {
                _content = new ContainerControl();
                _content.Name = "content";
                AddChild(_content);
            }
            if (Content is Control control)
            {
                control.AnchorBounds = AnchorBounds;
            }

            // setup visual bounds useful for debugging
            if (VisualBounds == null)
            {
                _visualBounds = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
                _visualBounds.Name = "visualBounds";
                _visualBounds.Alpha = 0.3f;
                _visualBounds.MouseEnabled = _visualBounds.MouseChildren = false;
                AddChild(_visualBounds);
            }
            // The debug rectangle is matched to the current bounds and starts hidden; ShowBounds
            // toggles its visibility.
            VisualBounds.Width = AnchorBounds.Width;
            VisualBounds.Height = AnchorBounds.Height;
            VisualBounds.Visible = false;

            // setup layouts
            _itemLayout = new HorizontalLayout();
            _itemLayout.HAnchor = HorizontalAnchor.Center;
            _itemLayout.VAnchor = VerticalAnchor.Center;
            _itemLayout.Container = Content;

            // Going through the FakeItems setter instead of the field triggers UpdateFakeData,
            // which fills the content. The displays are sized from _width and _height, not from
            // AnchorBounds, so their size comes from whatever BoxWidth and BoxHeight last stored.
            FakeItems = 3;
        }

        /// <summary>
        /// Replaces the content's children with _fakeItems new displays, and returns without
        /// changes if the content child does not exist yet.
        /// </summary>
        private void UpdateFakeData()
        {
            if (Content == null)
            {
                return;
            }
            _fakeData.Clear();
            Random random = new Random();
            for (int i = 0; i < _fakeItems; ++i)
            {
                // Each placeholder uses the first entry of Tokens.Table with an amount from
                // random.Next(1, 4), which is 1, 2 or 3 because the upper bound is exclusive.
                RecipeToken recipeToken = new RecipeToken(new Game.Data.Cells.TokenCell(Tokens.Table.ElementAt(0).Id), random.Next(1,4));
                _fakeData.Add(recipeToken);
            }
            // All existing children are removed before the new displays are added, so a later
            // Resize finds only these displays.
            Content.RemoveAllChildren();
            for (int i = 0; i < _fakeData.Count; ++i)
            {
                // Each display gets an equal share of the width and a height capped at that share,
                // so no item is taller than it is wide. Width 600, height 300 and three items give
                // 200 by 200, while height 150 gives 200 by 150. With zero items the loop never
                // runs, so this division is never reached.
                float size = _width / _fakeItems;
                // 0 is not set height and may have problems
                float itemHeight = _height;
                if (itemHeight > size)
                {
                    itemHeight = size;
                }

                IAPTokenDisplay tokenDisplay = new IAPTokenDisplay(size, itemHeight);
                Content.AddChild(tokenDisplay);
                
                tokenDisplay.SetContent(_fakeData[i].Token, _fakeData[i].Amount);
            }
        }


        /// <summary>
        /// Level 0 writes this class's members, and any higher level goes to the base with one less
        /// level. Tokens 2, 3, 7 and 8 write fields directly with no side effects. Tokens 11 to 15
        /// go through the properties, so they resize, raise OnWeightChange or rebuild the displays.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else switch (token)
                {
                    // VisualBounds and Content are read-only lookups, so writes to their tokens 16
                    // and 17 are accepted and ignored.
                    case 16: break;
                    case 17: break;
                    case 1: OnWeightChange = (IAPTokenRow.WeightChange)value; break;
                    case 2: _width = (float)value; break;
                    case 3: _height = (float)value; break;
                    case 4: _content = (ContainerControl)value; break;
                    case 5: _itemLayout = (HorizontalLayout)value; break;
                    case 6: _fakeData = (List<RecipeToken>)value; break;
                    case 7: _weight = (float)value; break;
                    case 8: _fakeItems = (int)value; break;
                    case 9: _visualBounds = (RectangleSprite)value; break;
                    case 10: _isInit = (bool)value; break;
                    case 11: BoxWidth = (float)value; break;
                    case 12: BoxHeight = (float)value; break;
                    case 13: Weight = (float)value; break;
                    case 14: FakeItems = (int)value; break;
                    case 15: ShowBounds = (bool)value; break;
                    default: throw new FastAccessException(token);
                }
        }
        /// <summary>
        /// Uses the same token numbering as SetFastValue. Tokens 16 and 17 return the children
        /// found by name, which can differ from the _visualBounds and _content fields at tokens 9
        /// and 4.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return OnWeightChange;
                case 2: return _width;
                case 3: return _height;
                case 4: return _content;
                case 5: return _itemLayout;
                case 6: return _fakeData;
                case 7: return _weight;
                case 8:return _fakeItems;
                case 9: return _visualBounds;
                case 10:return _isInit;
                case 11:return BoxWidth;
                case 12:return BoxHeight;
                case 13:return Weight;
                case 14:return FakeItems;
                case 15:return ShowBounds;
                case 16:return VisualBounds;
                case 17:return Content;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Built once while holding the type lock, with 17 keys covering fields and properties. A
        /// key found here gets the level in bits 24 and up, so Weight at level 0 stays 13. Any
        /// other key is resolved by ContainerControl at level + 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetIAPTokenRowFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(17){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "OnWeightChange")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_width")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow", "_height")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_content")] =4, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_itemLayout")] = 5, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_fakeData")] = 6, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_weight")] = 7, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_fakeItems")] = 8, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_visualBounds")] = 9, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "_isInit")] = 10, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "BoxWidth")] = 11, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "BoxHeight")] =
                12, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow", "Weight")] = 13, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "FakeItems")] = 14, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "ShowBounds")] = 15, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "VisualBounds")] = 16, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRow",
                    "Content")] = 17
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }
    }
}
