/*
 * A tab button that has two nine-slice backgrounds, a text label and an icon. Setting ButtonWidth
 * sizes both backgrounds from one value. Setting Selected shows or hides the selected background
 * and switches the label color. Setting Text stores the raw string and shows it upper-cased on the
 * left-aligned label. The constructor turns off mouse input on child controls and defers a second
 * mouse setup to the AddedToStage event.
 */
using System;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;

namespace UserInterface.Menus.GroundPainting.Components
{
    [UIDesigner("", line: 0xf)]
    [UIAsset("Menus/UITemplates/edit_mode/track_tab.ui")]
    [FastAccess]
    public class RaceTrackTabButton : ContainerControl
    {
        #region Data
        public string Filter;

        [Data]
        private float _buttonWidth = 0;
        
        [Data]
        private bool _selected = false;
        
        [Data]
        private string _text;
        #endregion

        #region Interface
        [Data]
        [FastAccess]
        private NineSliceSprite bg_notselected;
        
        [Data]
        [FastAccess]
        private NineSliceSprite bg_selected;
        
        [Data]
        [FastAccess]
        private TextBase label;
        
        [Data]
        [FastAccess]
        private ImageSprite icon;

        [FastAccess]
        public float ButtonWidth
        {
            get
            {
                return _buttonWidth;
            }
            set
            {
                _buttonWidth = value;
                // Bg returns bg_notselected. The stored value leaves out the 8-unit margin, so the
                // getter returns the unpadded width.
                Bg.Width = _buttonWidth + 8f;
                // The selected background adds the same fixed margin,
                // e.g. 200 becomes 208.
                bg_selected.Width = _buttonWidth + 8f;
            }
        }

        [FastAccess]
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // Only the selected background is toggled. bg_notselected stays as it is, and the
                // selected background is shown over it or hidden.
                if (_selected)
                {
                    bg_selected.Visible = true;
                    label.TextColor = 0x00436884;
                }
                else
                {
                    bg_selected.Visible = false;
                    label.TextColor = 0x0061ACE1;
                }
            }
        }

        [FastAccess]
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // The backing field keeps the original casing. Only the displayed label text is
                // upper-cased.
                _text = value;
                label.AntiSpillType = AntiSpillType.None
                    | AntiSpillType.None;
                label.Align = TextFormatAlign.Left;
                label.Text = _text.ToLocalUpper();
            }
        }

        [FastAccess]
        public NineSliceSprite Bg => bg_notselected;

        [FastAccess]
        public TextBase Textfield => label;

        [FastAccess]
        public ImageSprite Icon => icon;
        #endregion

        #region Constructors
        public RaceTrackTabButton() 
        {
            // Child sprites do not take mouse input themselves, so the button acts as one target.
            MouseChildren = false;
            // Init is not called here. It runs on each AddedToStage event, once the control is on
            // stage.
            AddedToStage += Init;
        }
        #endregion
        
        #region Main Functions
        private void Init(object sender, EventArgs e)
        {
            // The chained assignment sets both MouseChildren and MouseEnabled on the selected
            // background to false.
            bg_selected.MouseChildren = bg_selected.MouseEnabled = false;
        }
        #endregion
                
        private void InitializeEvents()
        {
        }
    }
}
