/*
 * Shows a dialog chapter one popup at a time. LoadNewChapterDialog stores the root and the
 * chapter, subscribes to popup closing, and shows the first entry. Each time a DialogPopup closes,
 * UpdateDialog shows the next entry. When the index reaches the count of BodyID, the state is
 * cleared and OnDialogFinished is raised. Title, body, character and 3D entries are all read at
 * the same index, so the non-empty lists must be at least as long as BodyID. The fast-access
 * members expose the five fields by token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Data.Racing;
using Game.Utils;
using UserInterface.Managers;
using UserInterface.Popups;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public class DialogManager : Component, IFastAccess
    {
        private RootManager _root;

        /// <summary>
        /// Position of the next entry to show. It is raised after each popup is requested, so it
        /// also counts the entries shown so far.
        /// </summary>
        private int    _currentDialogIndexInDialogChapter = 0;
        private DialogChapter _currentDialogChapter     = null;

        public Action<DialogChapter> OnDialogFinished;
        public Action<DialogChapter,int> OnDialogIndexShown;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        protected DialogManager()
        {

        }

        /// <summary>
        /// Detaches from the popup manager so that closing popups no longer call into a destroyed
        /// component.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_root != null)
            {
                _root.PopupManager.CurrentPopupClose -= OnPopupClosed;
            }
        }

        public void LoadNewChapterDialog(RootManager root,DialogChapter dialogChapter)
        {
            // Drops the handler from any previous root first, so loading again does not leave two
            // subscriptions that would advance twice on each close.
            if (_root != null)
            {
                _root.PopupManager.CurrentPopupClose -= OnPopupClosed;
            }
            _root = root;
            _root.PopupManager.CurrentPopupClose += OnPopupClosed;
            _currentDialogChapter = dialogChapter;
            _currentDialogIndexInDialogChapter = 0;
            UpdateDialog();
        }

        public void UnLoadNewChapterDialog()
        {
            if (_root != null)
            {
                _root.PopupManager.CurrentPopupClose -= OnPopupClosed;
            }
            _currentDialogIndexInDialogChapter = 0;
            _root = null;
            _currentDialogChapter = null;
        }
        
        private void OnPopupClosed(PopupEventArgs e)
        {
            // Only the closing of a DialogPopup advances the chapter; other popups closing are
            // ignored.
            if (e.type == typeof(DialogPopup))
                UpdateDialog();
        }

        public void UpdateDialog()
        {
            if (_currentDialogChapter != null)
            {
                // Example: BodyID has 3 entries. Indices 0, 1 and 2 each show a popup, and after
                // the third close the index is 3, which equals Count, so the chapter ends. A null
                // or empty BodyID ends the chapter at once on load, without showing any popup.
                if (!(_currentDialogChapter.BodyID != null && _currentDialogChapter.BodyID.Any())
                    || _currentDialogIndexInDialogChapter == _currentDialogChapter.BodyID.Count)
                {
                    // The state is cleared before the finish callback runs, so handlers may load
                    // a new chapter; they still receive the finished chapter as their argument.
                    DialogChapter finishedChapter = _currentDialogChapter;
                    UnLoadNewChapterDialog();
                    OnDialogFinished?.Invoke(finishedChapter);
                }
                else
                {
                    // With no root, nothing is shown and the index stays where it is.
                    if (_root != null)
                    {
                        PopupData d = new PopupData(typeof(DialogPopup),null);
                        d.title = _currentDialogChapter.TitleID.ElementAt(_currentDialogIndexInDialogChapter).LocString();
                        d.IsDescLocalised = true;
                        d.HasTemplate= true;
                        d.desc = _currentDialogChapter.BodyID.ElementAt(_currentDialogIndexInDialogChapter).LocString();
                        // The character image is set only when the list has entries, and it is
                        // read at the same index as the body.
                        if (_currentDialogChapter.CharacterID.Any())
                        {
                            d.image = _currentDialogChapter.CharacterID.ElementAt(_currentDialogIndexInDialogChapter);
                        }
                        if (_currentDialogChapter.Character3D != null && _currentDialogChapter.Character3D.Count > 0)
                        {
                            d.char3d = _currentDialogChapter.Character3D.ElementAt(_currentDialogIndexInDialogChapter);
                        }
                        d.layer = _root.LayerIAP;
                        d.hasFollowup = false;
                        d.playInAnimation = true;
                        d.AnimationTime = 50;
                        d.DialogTypeID = _currentDialogChapter.DialogTypeID;
                        // The closing of this DialogPopup is what brings control back through
                        // OnPopupClosed to show the next entry.
                        d.CloseOnTouchBegin = true;

                        if (_root != null)
                        {
                            _root.PopupManager.ShowPopup(d);
                            // Handlers receive the zero-based index of the entry just shown,
                            // because the increment comes after this call.
                            OnDialogIndexShown?.Invoke(_currentDialogChapter,_currentDialogIndexInDialogChapter);
                        }
                        _currentDialogIndexInDialogChapter++;
                    }
                }
            }
           
        }

        #region FAST ACCESS ASPECTS
        /// <summary>
        /// A nonzero level forwards to the base with the level reduced by one. At level zero,
        /// tokens 1 to 5 are the same numbers ayf assigns to the five fields.
        /// </summary>
        void IFastAccess.SetFastValue ( int token, int level, object value )
        {
            if ( level != 0 )
            {
                this.SetFastValueAtLevel ( token, level - 1, value );
                return;
            }

            switch ( token )
            {
                case 1: _root = (global::UserInterface.Managers.RootManager) value; break;
                case 2: _currentDialogIndexInDialogChapter = (int) value; break;
                case 3: _currentDialogChapter = (global::Game.Data.Racing.DialogChapter) value; break;
                case 4: OnDialogFinished = (global::System.Action<global::Game.Data.Racing.DialogChapter>) value; break;
                case 5: OnDialogIndexShown = (global::System.Action<global::Game.Data.Racing.DialogChapter, int>) value; break;
                default: throw new FastAccessException ( token );
            }
        }
        
        object IFastAccess.GetFastValue ( int token, int level )
        {
            if ( level != 0 )
            {
                return this.GetFastValueAtLevel ( token, level - 1 );
            }
            switch ( token )
            {
                case 1: return _root;
                case 2: return _currentDialogIndexInDialogChapter;
                case 3: return _currentDialogChapter;
                case 4: return OnDialogFinished;
                case 5: return OnDialogIndexShown;
                default: throw new FastAccessException ( token );
            }
        }
        
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls build the
        /// map only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl ( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected static new int ayf ( FastTokenKey fastTokenKey, int level )
        {
            if ( __FastAccessMap == null ) __FastAccessMap = new global::System.Collections.Generic.Dictionary<FastTokenKey, int> ( 5 )
            {
                { new FastTokenKey ( "[UserInterface.dll]UserInterface.Menus.SpecialEvents.Racing.DialogManager", "_root" ), 1 },
                { new FastTokenKey ( "[UserInterface.dll]UserInterface.Menus.SpecialEvents.Racing.DialogManager", "_currentDialogIndexInDialogChapter" ), 2 },
                { new FastTokenKey ( "[UserInterface.dll]UserInterface.Menus.SpecialEvents.Racing.DialogManager", "_currentDialogChapter" ), 3 },
                { new FastTokenKey ( "[UserInterface.dll]UserInterface.Menus.SpecialEvents.Racing.DialogManager", "OnDialogFinished" ), 4 },
                { new FastTokenKey ( "[UserInterface.dll]UserInterface.Menus.SpecialEvents.Racing.DialogManager", "OnDialogIndexShown" ), 5 }
            };
            int token;
            // A name found here gets the level packed into bit 24 and above. For example, "_root"
            // at level 2 gives 1 | 2 << 24 = 33554433. A name not found here is resolved by
            // Component at level + 1.
            if ( !__FastAccessMap.TryGetValue ( fastTokenKey, out token ) ) token = Component.GetFastTokenAtLevel ( fastTokenKey, level + 1 );
            else token |= level << 24;
            return token;
        }
        #endregion
    }
}
