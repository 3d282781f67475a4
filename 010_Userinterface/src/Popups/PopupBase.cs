/*
 * Ties popup setup and teardown to stage events and gives subclasses hooks for building children,
 * registering listeners, showing data and closing. The constructor subscribes Init to
 * AddedToStage. Init unhooks itself, calls ElementsSetup and then AddBaseEventListeners, which
 * subscribes Destroy to RemovedFromStage so that leaving the stage runs RemoveBaseEventListeners.
 * Overrides of these hooks must call base to keep that chain intact. Show stores the popup data,
 * Hide unloads images, sets the data's Closed result and notifies PopupClose, and the IFastAccess
 * members expose four members by token, passing other levels to ContainerControl.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Managers;

namespace UserInterface.Popups
{
    public class PopupBase : ContainerControl, IFastAccess
    {
        public PopupData data { get; private set; }
        
        /// <summary>
        /// Invoked last in Hide, with this popup as its argument.
        /// </summary>
        public OnPopupClose PopupClose;
        public RootManager Root;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        
        /// <summary>
        /// Defaults to true; subclasses can override it, and it is readable through token 4.
        /// </summary>
        public virtual bool StillRelevant => true;

        public PopupBase()
        {
            AddedToStage += Init;
        }
        
        /// <summary>
        /// Unsubscribes itself first, so setup and listener registration run once per instance. If
        /// the popup is removed and added again, neither runs again.
        /// </summary>
        protected void Init(object sender, EventArgs e) 
        {
            AddedToStage -= Init;
            ElementsSetup();
            AddBaseEventListeners();
        }

        protected virtual void ElementsSetup()
        {
            
        }
        
        protected virtual void AddBaseEventListeners() 
        {
            RemovedFromStage += Destroy;
        }
        
        protected virtual void Destroy(object sender, EventArgs e) 
        {
            RemoveBaseEventListeners();
        }
        
        protected virtual void RemoveBaseEventListeners() 
        {
            RemovedFromStage -= Destroy;
        }

        public virtual void Show(PopupData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Images are unloaded, then the data's Closed result is set to true, then PopupClose
        /// fires. The null-conditionals let a popup with no data, no Closed or no callback still
        /// close.
        /// </summary>
        public virtual void Hide()
        {
            UserInterface.Utilities.MenuUtils.UnloadImages(this);
            data?.Closed?.TrySetResult(true);
            PopupClose?.Invoke(this);
        }

        public virtual void OnBackKeyPress()
        {
            Hide();
        }

        public delegate void OnPopupClose(PopupBase popup);

        /// <summary>
        /// Default closing arguments are a fresh PopupEventArgs; subclasses override this to supply
        /// their own.
        /// </summary>
        public virtual PopupEventArgs GetClosingArgs()
        {
            return new PopupEventArgs();
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    // StillRelevant is read-only, so setting token 4 is accepted and ignored.
                    case 4:
                        break;
                    case 1:
                        PopupClose = (OnPopupClose)value;
                        break;
                    case 2:
                        Root = (RootManager)value;
                        break;
                    case 3:
                        data = (PopupData)value;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object value;
            if (level != 0)
            {
                value = base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        value = PopupClose;
                        break;
                    case 2:
                        value = Root;
                        break;
                    case 3:
                        value = data;
                        break;
                    case 4:
                        value = StillRelevant;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
            return value;
        }

        /// <summary>
        /// The type-level lock makes the lazy map build happen once under concurrent calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetPopupBaseFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(4)
                {
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.PopupBase", "PopupClose"),1 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.PopupBase", "Root"),2 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.PopupBase", "data"),3 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.PopupBase", "StillRelevant"),4 },
                };
            }
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var value))
            {
                // A missed key goes to ContainerControl with level + 1; a found token is tagged
                // with the level in bits 24 and up.
                value = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                value |= (level << 24);
            }
            return value;
        }
    }
}
