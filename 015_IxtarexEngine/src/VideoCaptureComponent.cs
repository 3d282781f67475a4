/*
 * Records a chosen view, game or editor, into a native capture object, with optional audio written
 * to a .wav file through the first IAudio component found under the world root. StartRecording and
 * StopRecording only flip the Recording flag. The next OnRender pass of the matching view does the
 * work: it creates the capture, resolves the output names, saves and overrides the world's forced
 * constant-update settings, and later tears all of this down and restores those settings.
 * OnPostRender writes frames between these passes. In constant-update mode it writes one frame per
 * pass. Otherwise it writes as many frames as wall-clock time calls for, and it can add one blank
 * frame with a beep so audio and video can be lined up.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using glitch.util;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Component used to save a series of images that can be used to create a video file from a game or
    /// level view (in-game or in-editor).
    /// </summary>
    [Component("Graphics/Video Capture", true)]
    [EditorOnly]
    public class VideoCaptureComponent : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// Raised after Recording becomes true. RecordingStopped is raised while Recording is still
        /// true.
        /// </summary>
        public event Action RecordingStarted;
        public event Action RecordingStopped;
        /// <summary>
        /// Defines the view type of the capture: game view or editor view.
        /// </summary>
        public enum Views
        {
            Game, Editor
        }

        /// <summary>
        /// The string matches the private NotRecording property below, so these settings stay
        /// locked while a recording runs.
        /// </summary>
        [EnabledIf("NotRecording")]
        public VideoCaptureFormat Format { get; set; }
        [EnabledIf("NotRecording")]
        public VideoCaptureEncoder Encoder { get; set; }
        [EnabledIf("NotRecording")]
        public bool ConstantUpdate { get; set; }
        [EnabledIf("NotRecording")]
        public int FrameRate { get; set; } = 30;
        [EnabledIf("NotRecording")]
        public bool Audio { get; set; } = true;
        /// <summary>
        /// Enabled only while not recording and with Audio on, matching NotRecordingAndAudio.
        /// </summary>
        [EnabledIf("NotRecordingAndAudio")]
        public bool AudioSyncFrame { get; set; } = true;
        [EnabledIf("NotRecordingAndAudio")]
        public WavWriter.AudioFormat AudioFormat { get; set; } = WavWriter.AudioFormat.PCM;

        /// <summary>
        /// True from the OnRender pass that opened the capture until the pass that closes it. It
        /// lags Recording, which the public methods change at once.
        /// </summary>
        private bool begun;

        /// <summary>
        /// Holds the world's own constant-update settings from before the capture, so they can be
        /// put back when it stops.
        /// </summary>
        private bool worldConstantUpdateEnabled;
        private Time worldConstantUpdateTime;

        /// <summary>
        /// Set only in real-time mode. OnPostRender measures elapsed time from it to work out how
        /// many frames are due.
        /// </summary>
        private Time startTime;
        private int capturedFrameCount;
        /// <summary>
        /// Frames the elapsed time calls for, compared with capturedFrameCount to get how many
        /// frames are still owed.
        /// </summary>
        private int expectedFrameCount;
        private bool syncBeeped;

        /// <summary>
        /// Native capture object. It is IntPtr.Zero whenever no capture is open or creation
        /// returned nothing.
        /// </summary>
        private IntPtr handle;
        private IAudioCapture audioCapture;

        /// <summary>
        /// Returns FrameRate unchanged. It sets the fixed world step and the native recording rate.
        /// </summary>
        public int GetEffectiveFrameRate()
        {
            return FrameRate;
        }

        /// <summary>
        /// Releases a still-open capture. Zeroing the handle makes a second call do nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            if (handle != IntPtr.Zero)
            {
                ReleaseCapture_private(handle);

                handle = IntPtr.Zero;
            }
        }

        public void StartRecording()
        {
            if (!Recording)
            {
                Recording = true;

                RecordingStarted?.Invoke();
            }
        }

        public void StopRecording()
        {
            if (Recording)
            {
                RecordingStopped?.Invoke();

                Recording = false;
            }
        }

        /// <summary>
        /// Builds a unique name from the video path, then swaps the extension to .wav.
        /// </summary>
        private string GetEffectiveAudioFileName(string path)
        {
            return System.IO.Path.ChangeExtension(GetEffectiveFileName(World, path), ".wav");
        }

        /// <summary>
        /// Substitutes only the file-name part; the directory and extension are kept. Example: path
        /// "cap/$Level.avi" with level "levels/Intro.lvl" gives "cap/Intro.avi"; if that exists, it
        /// tries "cap/Intro_2.avi", then "cap/Intro_3.avi", and so on.
        /// </summary>
        public static string GetEffectiveFileName(World world, string path)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            string file = System.IO.Path.GetFileNameWithoutExtension(path);
            string ext = System.IO.Path.GetExtension(path);

            string levelName = System.IO.Path.GetFileNameWithoutExtension(world.CurrentLevelPath);
            file = file.Replace("$Level", levelName);

            file = file.Replace("$DateTime", System.DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            string finalPath;
            int i = 1;
            // The first try uses the bare name, and i is incremented after each try, so numbered
            // names start at _2. The loop ends at the first path that does not exist.
            do
            {
                if (i == 1)
                {
                    finalPath = System.IO.Path.Combine(dir, file + ext);
                }
                else
                {
                    finalPath = System.IO.Path.Combine(dir, $"{file}_{i}{ext}");
                }

                i++;
            } while (System.IO.File.Exists(finalPath));

            return finalPath;
        }

        [FileName("Avi Video Files", "*.avi", MustExist = false)]
        public string FileName { get; set; }

        /// <summary>
        /// True only when this render pass is of the kind chosen in View. Start, stop and frame
        /// writing all wait for such a pass.
        /// </summary>
        private bool DoCapture(RenderInfo renderInfo)
        {
            return (renderInfo.IsEditorView && View == Views.Editor) ||
                   (!renderInfo.IsEditorView && View == Views.Game);
        }

        [EnabledIf("NotRecording")]
        public Views View { get; set; }

        public bool Recording { get; private set; }

        private bool NotRecording => !Recording;
        private bool NotRecordingAndAudio => !Recording && Audio;

        public override void OnUpdate()
        {
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            if (Recording)
			{
				if (!begun && DoCapture(renderInfo))
				{
					begun = true;
					// Names are resolved here, at capture start, so the uniqueness check and
					// $DateTime use the moment recording actually begins.
					string absFileName = GameApplication.GetAbsolutePath(FileName);

					string newFileName = GetEffectiveFileName(World, absFileName);

					// The native side receives the directory and the base name separately; the
					// extension given in FileName is dropped.
					string dir = System.IO.Path.GetDirectoryName(newFileName);
					string file = System.IO.Path.GetFileNameWithoutExtension(newFileName);

					handle = CreateCapture_private(dir, file, (E_VIDEO_CAPTURE_OUTPUT_MODE)Format,
						(E_VIDEO_CAPTURE_VIDEO_ENCODER)Encoder, ConstantUpdate);

					// Audio is captured only in real-time mode. If no IAudio component exists,
					// audioCapture stays null and only video is written.
					if (Audio && !ConstantUpdate)
					{
						audioCapture = World.Root.AllComponents.OfType<IAudio>().FirstOrDefault()?.Capture(
							System.IO.File.OpenWrite(GetEffectiveAudioFileName(absFileName)), AudioFormat);
					}

					syncBeeped = false;
					capturedFrameCount = 0;

					// These are saved before either branch changes them, so the stop branch can
					// restore them exactly.
					worldConstantUpdateEnabled = World.ForceConstantUpdateEnabled;
					worldConstantUpdateTime = World.ForceConstantUpdateTime;

					if (ConstantUpdate)
					{
						// Example: FrameRate 30 gives a fixed step of 1/30 ≈ 0.0333 s, so each
						// world update advances by exactly one video frame.
						World.ForceConstantUpdateTime = Time.FromSeconds(1f / GetEffectiveFrameRate());
						World.ForceConstantUpdateEnabled = true;
					}
					else
					{
						startTime = GameApplication.Instance.ApplicationTime;
					}

					audioCapture?.Start();

					// If creation returned zero, native recording is not started and OnPostRender
					// writes no frames, but audio still runs.
					if (handle != IntPtr.Zero)
					{
						StartRecording_private(handle, GetEffectiveFrameRate());
					}
				}
			}
			else
            {
                // Teardown waits for the first matching pass after Recording is cleared, so a
                // capture is closed on the same kind of view that opened it.
                if (begun && DoCapture(renderInfo))
                {
                    begun = false;

                    if (handle != IntPtr.Zero)
                    {
                        StopRecording_private(handle);

                        ReleaseCapture_private(handle);

                        handle = IntPtr.Zero;
                    }

                    if (audioCapture != null)
                    {
                        audioCapture?.Stop();
                        audioCapture?.Dispose();

                        audioCapture = null;
                    }

                    // Puts back the world settings saved at start, undoing the fixed step set for
                    // constant-update mode.
                    World.ForceConstantUpdateTime = worldConstantUpdateTime;
                    World.ForceConstantUpdateEnabled = worldConstantUpdateEnabled;
                }
            }
        }

        /// <summary>
        /// Runs after rendering so the frame holds the finished image. In real-time mode, slow
        /// passes repeat the current image to catch up and fast passes may write nothing. Example:
        /// FrameRate 30 and 0.5 s elapsed give 15 expected frames; with 12 already captured, this
        /// pass writes 3.
        /// </summary>
        public override void OnPostRender(RenderInfo renderInfo)
        {
            if (!Recording || handle == IntPtr.Zero)
            {
                return;
            }

            if (DoCapture(renderInfo))
            {
                int frameCount = 1;

                // Computed in every mode, but in constant-update mode only the sync check reads
                // it, and that check needs audio, which is off in that mode.
                Time elapsedTime = GameApplication.Instance.ApplicationTime - startTime;

                if (!ConstantUpdate)
                {
                    expectedFrameCount = (int)(elapsedTime.Seconds * FrameRate);
                    frameCount = expectedFrameCount - capturedFrameCount;
                }

                bool beep = false;

                // The sync beep is sent only once per recording, after more than one second, only
                // when audio is being captured and on a pass that writes a frame. The matching
                // video frame is blank, so audio and video can be lined up in editing.
                if (AudioSyncFrame && audioCapture != null && elapsedTime.Seconds > 1 && !syncBeeped && frameCount > 0)
                {
                    beep = true;
                    syncBeeped = true;

                    // The beep lasts one frame, at 1/FrameRate seconds, to match the single blank
                    // frame.
                    audioCapture?.Beep(1000, Time.FromSeconds(1f / FrameRate));
                }

                // When beeping, the first of this pass's frames is replaced by the blank frame and
                // the rest are normal captures.
                for (int i = 0; i < frameCount; i++)
                {
                    if (beep)
                    {
                        CaptureBlankFrame_private(handle);
                        beep = false;
                    }
                    else
                    {
                        CaptureFrame_private(handle);
                    }
                }

                capturedFrameCount += frameCount;
            }

            // Runs on every recording pass with an open capture, including passes of the other
            // view.
            audioCapture?.Update();
        }

        /// <summary>
        /// Returns false for a blank name, a missing target directory, or any exception from
        /// resolving the path.
        /// </summary>
        public bool ValidateFileName()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(FileName))
				{
					return false;
				}

				return System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(GameApplication.GetAbsolutePath(FileName)));
			}
			catch
            {
				return false;
            }
		}

		#region NativeHandleClass


		/// <summary>
		/// Native object pointer set through InitSelf. It is separate from the capture handle; Self
		/// throws once it is zero.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self = IntPtr.Zero;

		protected event Action Disposing;

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}

				return self;
			}
		}

		/// <summary>
		/// With autoDestroy false, the finalizer is suppressed and CloseHandle leaves the native
		/// object alone.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;

			this.autoDestroy = autoDestroy;

			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private bool autoDestroy = true;

		/// <summary>
		/// Destructs the native object only when this component owns it, then clears the pointer so
		/// it is never destructed twice.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				VideoCaptureComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		#endregion NativeHandleClass

		#region Dispose

		/// <summary>
		/// Suppressing finalization after disposal means the undisposed warning is not printed.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

		private bool disposed = false;

		/// <summary>
		/// The disposed flag makes repeated calls do nothing. Disposing is raised only on explicit
		/// disposal, but the handle is closed either way.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only prints a warning; it does not release the native object.
		/// </summary>
		~VideoCaptureComponent()
		{
			Console.WriteLine("WARNING: Object of type VideoCaptureComponent was not disposed");
		}

        #endregion Dispose

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_Destruct(IntPtr self);

        #region Native methods declarations
        #region NativeHandleMethods

        /// <summary>
        /// Each string goes through the UTF-8 marshaler and is read back into a managed string,
        /// which is then passed to the import. Both native buffers are freed after the call. If
        /// marshaling yields zero, the original string is passed instead.
        /// </summary>
        protected static IntPtr CreateCapture_private(string outputDir, string tag, E_VIDEO_CAPTURE_OUTPUT_MODE format, E_VIDEO_CAPTURE_VIDEO_ENCODER encoder, [MarshalAs(UnmanagedType.U1)] bool constantUpdate)
		{
			IntPtr p0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(outputDir);
			outputDir = p0 != IntPtr.Zero ? Marshal.PtrToStringAnsi(p0) : outputDir;

			IntPtr p1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(tag);
			tag = p1 != IntPtr.Zero ? Marshal.PtrToStringAnsi(p1) : tag;

			var __result0__ = VideoCaptureComponent_CreateCapture_private(outputDir, tag, format, encoder, constantUpdate);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(p0);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(p1);
			return __result0__;
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_CreateCapture_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VideoCaptureComponent_CreateCapture_private([In]string outputDir, [In]string tag, [In]E_VIDEO_CAPTURE_OUTPUT_MODE format, [In]E_VIDEO_CAPTURE_VIDEO_ENCODER encoder, [In, MarshalAs(UnmanagedType.U1)]bool constantUpdate);
		protected static void ReleaseCapture_private(IntPtr handle)
		{
			VideoCaptureComponent_ReleaseCapture_private(handle);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_ReleaseCapture_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_ReleaseCapture_private([In]IntPtr handle);
		protected static void CaptureFrame_private(IntPtr handle)
		{
			VideoCaptureComponent_CaptureFrame_private(handle);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_CaptureFrame_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_CaptureFrame_private([In]IntPtr handle);
		protected static void CaptureBlankFrame_private(IntPtr handle)
		{
			VideoCaptureComponent_CaptureBlankFrame_private(handle);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_CaptureBlankFrame_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_CaptureBlankFrame_private([In]IntPtr handle);
		protected static void StartRecording_private(IntPtr handle, [In]int frameRate)
		{
			VideoCaptureComponent_StartRecording_private(handle, frameRate);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_StartRecording_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_StartRecording_private([In]IntPtr handle, [In]int frameRate);
		protected static void UpdateRecording_private(IntPtr handle, [In]int frameRate)
		{
			VideoCaptureComponent_UpdateRecording_private(handle, frameRate);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_UpdateRecording_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_UpdateRecording_private([In]IntPtr handle, [In]int frameRate);
		protected static void StopRecording_private(IntPtr handle)
		{
			VideoCaptureComponent_StopRecording_private(handle);
		}
		[DllImport("nativeengine", EntryPoint = "VideoCaptureComponent_StopRecording_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void VideoCaptureComponent_StopRecording_private([In]IntPtr handle);

		#endregion NativeHandleMethods

		#endregion Native methods declarations
	}
}
