/*
 * Routes callbacks from the native text field to the managed wrapper that owns the matching native
 * pointer. The static constructor builds two delegates, keeps them in static fields and registers
 * each with the native side once per process. Each new instance is recorded in instanceMap under
 * its native pointer, and its Disposing handler removes it, so callbacks for unknown pointers do
 * nothing. Content-change callbacks become the ContentChanged event, and embedded-clip callbacks
 * create or reposition DisplayObjects inside EmbeddedMovieClips.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Util;

using Ixtarex.Engine.UI.Flash.Display;


namespace Ixtarex.Engine
{
    public partial class NativeTextfield
    {
        /// <summary>
        /// Keyed by native pointer, and every access locks the map itself.
        /// </summary>
        static Dictionary<IntPtr, NativeTextfield> instanceMap = new Dictionary<IntPtr, NativeTextfield>(MoreRuntime.IntPtrEqualityComparer);
        /// <summary>
        /// These static references keep the delegates reachable, because native code holds only
        /// function pointers and a collected delegate would leave it calling a dead thunk.
        /// </summary>
        static ContentChangedFunction OnEmitterStateChangedDelegate;
        static EmbeddedMovieClipCB embeddedMovieClipCB;

        static NativeTextfield()
        {
            OnEmitterStateChangedDelegate = new ContentChangedFunction(ContentChangedDelegate);
            embeddedMovieClipCB = new EmbeddedMovieClipCB(EmbeddedMovieClipDelegate);
            SetContentChangedDelegate(OnEmitterStateChangedDelegate);
            SetEmbeddedMovieClipCallback(embeddedMovieClipCB);
        }


        public NativeTextfield()
        {
            ConstructNative();
            lock (instanceMap)
            {
                // Add throws if the pointer is already a key, so each native pointer maps to
                // exactly one wrapper.
                instanceMap.Add(self, this);
            }
            Disposing += NativeTextfield_Disposing;
            Init();
            embeddedMovieClips = new DisplayObjectContainer() { MouseEnabled = false };
        }

        DisplayObjectContainer embeddedMovieClips;
        public DisplayObjectContainer EmbeddedMovieClips { get { return embeddedMovieClips; } }


        /// <summary>
        /// This runs from Dispose2 before CloseHandle, so self still holds the pointer used as the
        /// key.
        /// </summary>
        void NativeTextfield_Disposing()
        {
            Disposing -= NativeTextfield_Disposing;
            lock (instanceMap)
            {
                instanceMap.Remove(self);
            }
        }

        void OnContentChanged()
        {
            if (ContentChanged != null)
                ContentChanged(this, EventArgs.Empty);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(ContentChangedFunction))]
        static void ContentChangedDelegate(IntPtr instance)
        {
            // ContentChanged handlers run while the map lock is held.
            lock (instanceMap)
            {
                NativeTextfield nt;
                if (instanceMap.TryGetValue(instance, out nt))
                {
                    nt.OnContentChanged();
                }
            }
        }



        [MonoTouch.MonoPInvokeCallback(typeof(EmbeddedMovieClipCB))]
        static bool EmbeddedMovieClipDelegate(IntPtr instance, IntPtr nativeData)
        {
            NativeTextfield nt;
            lock (instanceMap)
            {
                if (!instanceMap.TryGetValue(instance, out nt))
                {
                    return false;
                }
            }

            // The native struct is copied into managed memory, and the changes in mode 0 are
            // copied back at the StructureToPtr call.
            var data = (EmbeddedMovieClipData)System.Runtime.InteropServices.Marshal.PtrToStructure(nativeData, typeof(EmbeddedMovieClipData));
            // Mode 0 creates a clip, mode 1 updates one, and any other mode returns false.
            if (data.m_mode == 0)//initialize mc 
            {
                DisplayObject clip = FlashEngine.Instance.CreateDisplayObject(data.m_className);
                if (clip == null)
                    return false;

                if (!string.IsNullOrEmpty(data.m_mcName))
                    clip.Name = data.m_mcName;
                data.m_width = clip.Width;
                data.m_height = clip.Height;
                nt.embeddedMovieClips.AddChild(clip);
                // The clip's child index becomes its uid, and mode 1 looks the clip up with
                // GetChildAt using that index.
                data.m_uid = nt.embeddedMovieClips.GetChildIndex(clip);
                data.m_mcName = null;
                data.m_className = null;
                System.Runtime.InteropServices.Marshal.StructureToPtr(data, nativeData, false);
                return true;
            }
            else if (data.m_mode == 1) //update mc
            {
                DisplayObject clip = nt.embeddedMovieClips.GetChildAt(data.m_uid);
                if (clip == null)
                    return false;

                // If the width is unchanged within 0.01, only X shifts by the local-bounds offset.
                // Otherwise the offset is scaled to the new width: with m_x 200, LocalBounds.X 10,
                // width 100 and new width 50, X = 200 - 10*50/100 = 195, then the width is set to
                // 50.
                if (GameMath.FPEqual(clip.Width, data.m_width, 0.01f))
                    clip.X = data.m_x - clip.LocalBounds.X;            //for text have not changed, just change position
                else
                {
                    clip.X = data.m_x - clip.LocalBounds.X * data.m_width / clip.Width;     //for text have changed, change size and position
                    clip.Width = data.m_width;
                }


                // Height and Y follow the same rule as width and X.
                if (GameMath.FPEqual(clip.Height, data.m_height, 0.01f))
                    clip.Y = data.m_y - clip.LocalBounds.Y;            //for text have not changed, just change position
                else
                {
                    clip.Y = data.m_y - clip.LocalBounds.Y * data.m_height / clip.Height;     //for text have changed, change size and position
                    clip.Height = data.m_height;
                }

                return true;
            }

            return false;
        }




        /// <summary>
        /// Raised from ContentChangedDelegate whenever the native side reports that this instance's
        /// content changed.
        /// </summary>
        public event EventHandler ContentChanged;


    }
}
