/*
 * Debug menu that plays video files chosen from a drop-down list inside a centered window over a
 * half-transparent backdrop. Init builds the window, a video surface sized to the window content,
 * and a list read from a JSON file of names. Choosing an entry sets the video's file under
 * Menus/video/. The close button and a tap on the backdrop both pop this menu off the stack.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Menus.Debug;
using Newtonsoft.Json.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Menus.Debug {
    class VideoPlayer : Controls.MenuBase {
		[Fast] private Widgets.FlatGrey.TopBarWindow _window;
        [Fast] private Ixtarex.Engine.UI.Flash.Media.Video _video;
        [Fast] private Widgets.DropDownMenu _videoList;
        
        private const float _margins = 20;
        private const float _listWidth = 600;
        private const float _listHeight = 100;

        public VideoPlayer() {
            // Turns off the default back button, so closing relies on the window's close button or
            // the backdrop tap.
            EnableBackButton = false;
        }

        /// <summary>
        /// Expects the file to hold a JSON array of strings. A missing file gives an empty list, so
        /// the drop-down opens with no entries.
        /// </summary>
        private List<string> DBG_LoadVideosDBFromJson(string filename) {
            JToken token = null;

            if(Ixtarex.Engine.TalrolinStream.Exists(filename)){
                token = Ixtarex.Engine.FileUtils.LoadJsonFromFile(filename);
                return token.ToObject<List<string>>();
            }

            return new List<string>();
        }

        protected override void Init() {
            base.Init();
			
            Rectangle rect = LocalViewport;
            var bg = UserInterface.Utilities.Draw.DrawRectangle(rect);
            bg.Alpha = 0.5f;
            AddChild(bg);
            
            _window = new Widgets.FlatGrey.TopBarWindow("Video Player", Widgets.FlatGrey.TopBarWindow.Style.LargeMenu);
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            AddChild(_window);
			_window.closeButton.onClick += CloseWindow;
			
            // Fills the content area less a 20-unit margin on every side: content of 1000 by 600
            // gives a 960 by 560 video at (20, 20).
            _video = new Ixtarex.Engine.UI.Flash.Media.Video((int)(_window.content.AnchorBounds.Width - _margins*2), (int)(_window.content.AnchorBounds.Height - _margins*2));
            _video.X = _margins;
            _video.Y = _margins;
            _window.content.AddChild(_video);

            var listItems = DBG_LoadVideosDBFromJson("Menus/video/video_files.json");
			_videoList = DisplayObject.Create<Widgets.DropDownMenu>();
            _videoList.SetContent(_window.content.AnchorBounds.Height, "Select video", listItems);
            // The list is a child of the window rather than its content, so this X is measured
            // from the window's edge: window width minus list width, less the margin and 80 more.
            _videoList.X = _window.AnchorBounds.Width - _videoList.AnchorBounds.Width - _margins - 80;
            _videoList.Y = 10;
            _videoList.onItemSelected += SelectVideo;
            _window.AddChild(_videoList);
            
            // ------- Event Handlers ------- //
            bg.TouchEnd += (object sender, TouchEventArgs touchEvent) => CloseWindow();
        }

        /// <summary>
        /// A null selection is ignored; list entries are names relative to Menus/video/.
        /// </summary>
        private void SelectVideo(string videoName) {
            if (videoName != null) {
                _video.File = "Menus/video/" + videoName;
            }
        }

        private void CloseWindow() {
            MenuStack.Pop();
        }
    }
}
