/*
 * Defines two display objects that play a video through a native player and draw its frames into
 * the display tree, plus the event argument types they report with. Each one registers its native
 * player with FlashEngine in its constructor, requests per-frame Advance calls, and releases the
 * native player in Dispose. Video2 also polls the native player on each Advance and turns its
 * events into StatusChanged notifications and a current play time. For that time it passes the
 * subtitle lines from every added source to every handler. Both classes expose their members to
 * IFastAccess through numeric tokens, with a level that selects which class in the hierarchy
 * answers.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Flash.Media {

	public class VideoPlaybackEventArgs : EventArgs {
		public enum StatusCode
		{
			Start,
			Stop,
			Pause,
			Resume
		}

		public readonly StatusCode Code;

		public VideoPlaybackEventArgs(StatusCode code)
		{
			Code = code;
		}
	}

	public class VideoErrorEventArgs : EventArgs {
		public enum ErrorCode {
			FAILED,
			STREAM_NOT_FOUND
		}
		
		public readonly ErrorCode Code;
		
		public VideoErrorEventArgs(ErrorCode code) {
			Code = code;
		}
	}

	/// <summary>
	/// DEPRECATED: use Video2 instead (this one will be removed in the future versions)
	/// Handles playing webm file/s
	/// </summary>
	[Obsolete("Use Video2 instead.")]
	public class Video : DisplayObjectContainer, IFastAccess {
		private int displayWidth;
		private int displayHeight;
		private string file;
		/// <summary>
		/// Lazily built table that maps class-qualified member names to this class's tokens; it is
		/// shared by all instances and filled by GetFastToken.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		/// <summary>
		/// Holds the subtitle sources and the handlers registered for them; the whole object can be
		/// swapped through fast-access token 4.
		/// </summary>
		class VideoSubtitles {
			public List<SubtitleSource> DBs { get; }
			public List<SubtitleHandler> Handlers { get; }
			
			public VideoSubtitles() {
				DBs = new List<SubtitleSource>();
				Handlers = new List<SubtitleHandler>();
			}
		}
		VideoSubtitles subtitles = new VideoSubtitles();
		
		public override float Width {
			get{
				return displayWidth;
			}
			set {
				// Fractional sizes are truncated before the native player is resized, e.g. 320.9
				// becomes 320.
				displayWidth = (int)value;
				UpdateDisplaySize();
			}
		}

		public override float Height {
			get {
				return displayHeight;
			}
			set {
				displayHeight = (int)value;
				UpdateDisplaySize();
			}
		}

		public Rectangle Bounds {
			get {
				return new Rectangle(0f, 0f, displayWidth, displayHeight);
			}
		}

		[Browsable(false)]
		public string File {
			get {
				return file;	
			}
			set {
				// File and Path share one field. Assigning the current value does nothing, and any
				// other value reloads the native player at once.
				if(value != file) {
					file = value;
					Load();
				}
			}
		}

		/// <summary>
		/// Path to video file.
		/// </summary>
		[FileName("FilePath", "*.ogg, *.webm")]
		public string Path {
			get {
				return file;	
			}
			set {
				// Behaves the same as File. File is hidden from property browsers, while this
				// property carries the file-name filter.
				if(value != file) {
					file = value;
					Load();
				}
			}
		}

		/// <summary>
		/// Register a .srt/.sub file for this video
		/// </summary>
		/// <param name="filePath">Path to file to use.</param>
		/// <returns>true if file could be loaded.</returns>
		public bool AddSubtitles( string filePath ) {
			var db = new SubtitleSource();
			// The source is initialised from the path and then validated by the overload below; an
			// invalid source yields false and is not kept.
			db.Init(filePath);
			return AddSubtitles( db );
		}
		
		public bool AddSubtitles( SubtitleSource db ) {
			if ( !db.IsValid() ) {
				return false;
			}
			subtitles.DBs.Add( db );
			return true;
		}

		public void RegisterSubtitleHandler( SubtitleHandler handler ) {
			subtitles.Handlers.Add( handler );
			// Handlers that draw through display objects have those objects added as children of
			// this container, so they are displayed along with the video.
			var flashh = handler as FlashSubtitleHandler;
			if ( flashh != null ) {
				flashh.GetDisplayObjects().ForEach( x=>AddChild(x));
			}
		}
		
		/// <summary>
		/// Event triggered when starting/stoping playback of video.
		/// </summary>
		public event VideoPlaybackEventHandler PlaybackChanged;
		
		/// <summary>
		/// Event triggered if an error occurs.
		/// </summary>
		public event VideoErrorEventHandler InitializationError;

        /// <summary>
        /// Defaults to a display size of 100 by 100.
        /// </summary>
        public Video() : this( 100, 100 ) { }

		NativeVideo nativeVideo = new NativeVideo();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="width">Width for rendering.</param>
		/// <param name="height">Height for rendering.</param>
		public Video(int width, int height) {
			// The nativeVideo field initializer has already run, so the native player exists when
			// it is registered together with this object.
			FlashEngine.Instance.RegisterNativeObject(nativeVideo, this);
			displayWidth = width;
			displayHeight = height;
			this.NeedsAdvance = true;
		}

		/// <summary>
		/// Set current playback location.
		/// </summary>
		/// <param name="time">New location.</param>
		public void Seek(float time) {
			nativeVideo.Seek(time);
		}

		/// <summary>
		/// Pauses the current playback.
		/// </summary>
		public void Pause() {
			nativeVideo.Pause();
		}

		/// <summary>
		/// Resumes a paused playback.
		/// </summary>
		public void Resume() {
			nativeVideo.Resume();
		}

		/// <summary>
		/// Loads the file specified in the file member
		/// </summary>
		private void Load() {
			// The display size is sent after loading, so a newly loaded file is set to the current
			// Width and Height.
			nativeVideo.Load(file);
			nativeVideo.SetDisplaySize(displayWidth, displayHeight);
		}
		
		internal override void DoDisplay(System.IntPtr renderHandler, DisplayParams displayParams) 
		{
			// When a callback list is present, the video only adds a DisplayCallback for itself
			// and lets the base class display its children, such as subtitle text fields. Without
			// a list, it renders the native frame immediately with the accumulated matrix and
			// color transform.
			if(displayParams.displayCallbackList != null)
			{
				displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
				base.DoDisplay(renderHandler, displayParams);
			}
			else
			{
				RenderNativeData data = new RenderNativeData();
				data.matrix = displayParams.matrix;
				data.colorTransform = displayParams.colorTransform;
				nativeVideo.Render(renderHandler, data);
			}
		}

		internal override DisplayObject GetTopMost(Vector2 localPos) {
			// Hit testing uses only the rectangle from the origin to the display size and returns
			// the video itself, never a child; e.g. a 320 by 240 video returns itself for (10, 10)
			// and null for (400, 10).
			if (this.Bounds.ContainsPoint(localPos))
			{
				return this;
			}
			return null;
		}

		public override Rectangle UpdateLocalBounds() {
			return new Rectangle(0f, 0f, displayWidth, displayHeight);
		}

		bool isPaused = false;

		/// <summary>
		/// Updates the video display size after the width or height has changed
		/// </summary>
		internal void UpdateDisplaySize() {
			nativeVideo.SetDisplaySize(displayWidth, displayHeight);
		}
		
		TimeSpan? playTime;
		public override void  Dispose() {
			base.Dispose();
			// Because of the null check, a second Dispose skips the native release.
			if(nativeVideo != null) {
				FlashEngine.Instance.DisposeNativeObject(nativeVideo);
				nativeVideo = null;
			}
			playTime = null;
		}
		
#region FastAccess
		/// <summary>
		/// Level 0 means the token belongs to this class; a higher level is passed to the base
		/// class with the level reduced by one.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level > 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}

			switch (token)
			{
				// Bounds is computed from the display size, so writes to it are ignored.
				case 12: /*Bounds*/ break;
				// Tokens that name fields write the field directly, with no side effects. So
				// displayWidth here does not resize the native player, while Width (token 10) goes
				// through the setter and does.
				case 1: /*displayWidth*/
					displayWidth = (int)value;
				break;
				case 2: /*displayHeight*/
					displayHeight = (int)value;
				break;
				case 3: /*file*/
					file = (string)value;
				break;
				case 4: /*subtitles*/
					subtitles = (VideoSubtitles)value;
				break;
				case 5: /*PlaybackChanged*/
					PlaybackChanged = (VideoPlaybackEventHandler)value;
				break;
				case 6: /*InitializationError*/
					InitializationError = (VideoErrorEventHandler)value;
				break;
				case 7: /*nativeVideo*/
					nativeVideo = (NativeVideo)value;
				break;
				case 8: /*isPaused*/
					isPaused = (bool)value;
				break;
				case 9: /*playTime*/
					playTime = (TimeSpan?)value;
				break;
				case 10: /*Width*/
					this.Width = (float)value;
				break;
				case 11: /*Height*/
					this.Height = (float)value;
				break;
				// Through the property setters, File and Path reload only when the value differs,
				// whereas token 3 changes the path without loading anything.
				case 13: /*File*/
					this.File = (string)value;
				break;
				case 14: /*Path*/
					this.Path = (string)value;
				break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Uses the same tokens as SetFastValue. Property tokens read through the getters, so Width
		/// returns the int field widened to float and Bounds returns a new Rectangle each time.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level > 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}

			switch (token)
			{
				case 1: /*displayWidth*/
					return this.displayWidth;
				case 2: /*displayHeight*/
					return this.displayHeight;
				case 3: /*file*/
					return this.file;
				case 4: /*subtitles*/
					return this.subtitles;
				case 5: /*PlaybackChanged*/
					return this.PlaybackChanged;
				case 6: /*InitializationError*/
					return this.InitializationError;
				case 7: /*nativeVideo*/
					return this.nativeVideo;
				case 8: /*isPaused*/
					return this.isPaused;
				case 9: /*playTime*/
					return this.playTime;
				case 10: /*Width*/
					return this.Width;
				case 11: /*Height*/
					return this.Height;
				case 12: /*Bounds*/
					return this.Bounds;
				case 13: /*File*/
					return File;
				case 14: /*Path*/
					return Path;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized on a static method locks the type, so concurrent first calls build the map
		/// only once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			// Built on first use; each key pairs this class's assembly-qualified name with a
			// member name, and the capacity matches the fourteen entries.
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(14) {{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "displayWidth"), 1},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "displayHeight"), 2},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "file"), 3},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "subtitles"), 4},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "PlaybackChanged"), 5},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "InitializationError"), 6},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "nativeVideo"), 7},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "isPaused"), 8},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "playTime"), 9},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "Width"), 10},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "Height"), 11},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "Bounds"), 12},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "File"), 13},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video", "Path"), 14}};
			}

			int result;
			// Names not declared here are looked up in DisplayObjectContainer one level further
			// down, so the level grows by one for each ancestor searched.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = DisplayObjectContainer.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// A found token carries its level in the bits from 24 upward; e.g. file (3) at
				// level 2 becomes 3 | (2 << 24) = 33554435, and at level 0 it stays 3.
				result |= level << 24;
			}
			return result;
		}
#endregion

	}

	/// <summary>
	/// Handles webm videos.
	/// </summary>
	public class Video2 : DisplayObjectContainer, IFastAccess {
		private const string logCategory = "video";
		/// <summary>
		/// Token table for Video2, built on the first GetFastToken call.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		class VideoSubtitles {
			public List<SubtitleSource> DBs { get; }
			public List<SubtitleHandler> Handlers { get; }

			public VideoSubtitles()
			{
				DBs = new List<SubtitleSource>();
				Handlers = new List<SubtitleHandler>();
			}
		}

		/// <summary>
		/// Created together with the object so that the constructor can register it; Dispose sets
		/// it to null.
		/// </summary>
		NativeVideo2 nativeVideo = new NativeVideo2();

		string file = "";
		/// <summary>
		/// Defaults to 320 by 240; it is the size used by Bounds, Width, Height and the default
		/// subtitle text field.
		/// </summary>
		System.Drawing.Size displaySize = new System.Drawing.Size(320, 240);
		/// <summary>
		/// Mirrors the value last passed to SetBufferSize; this class does not send the default of
		/// 30 to the native player.
		/// </summary>
		int maxFramesToBuffer = 30;
		VideoSubtitles subtitles = new VideoSubtitles();
		
		/// <summary>
		/// Last play time in seconds, as reported by a Timestamp event. It is null until one
		/// arrives and again after playback starts or stops, and subtitle updates are skipped while
		/// it is null.
		/// </summary>
		double? playTime = null;

		public Video2() {
			FlashEngine.Instance.RegisterNativeObject(nativeVideo, this);
			NeedsAdvance = true;
		}

		/// <summary>
		/// Dispose internal resources. 
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			if (nativeVideo != null) {
				// The audio track has to be detached before nativeVideo is cleared, because
				// SetAudioTrack calls through that field.
				SetAudioTrack(null);
				FlashEngine.Instance.DisposeNativeObject(nativeVideo);
				nativeVideo = null;
			}
			playTime = null;
		}

		/// <summary>
		/// Set media file to use.
		/// </summary>
		/// <param name="filePath">Path to file.</param>
		public void SetFile(string filePath)
		{
			// Null or empty paths are ignored and leave the current file loaded; otherwise
			// playback stops before the new file loads.
			if( string.IsNullOrEmpty(filePath) ) {
				return;
			}
			file = filePath;
			nativeVideo.Stop();
			nativeVideo.Load(file);
		}

		/// <summary>
		/// What resolution to use for rendering.
		/// </summary>
		/// <param name="w">Width</param>
		/// <param name="h">Height</param>
		public void SetDisplaySize( int w, int h )
		{
			// System.Drawing.Size is a struct held in a field, so its Width and Height can be
			// changed in place.
			displaySize.Width = w;
			displaySize.Height = h;
			nativeVideo.SetDisplaySize( w, h );
		}

		/// <summary>
		/// Use to specify what is the queue size for decoded frames.
		/// Larger values will create larger memory pressure, but can be stored for a longer time.
		/// </summary>
		/// <param name="value">Buffer size.</param>
		public void SetBufferSize( int value )
		{
			maxFramesToBuffer = value;
			// Changing the queue size stops the current playback first.
			nativeVideo.Stop();
			nativeVideo.SetBufferSize( value );
		}

		/// <summary>
		/// Start playing file.
		/// </summary>
		public void Play()
		{
			// If subtitles were added but no handler was, a default text field covering the whole
			// display is created, with left alignment replacing its centered default. It is sized
			// only here and does not follow later SetDisplaySize calls.
			if( subtitles.DBs.Count > 0 && subtitles.Handlers.Count == 0 ) {
				var h = new DefaultSubtitleHandler();
				h.Tf.Width = displaySize.Width;
				h.Tf.Height = displaySize.Height;
				h.Tf.Align = TextFormatAlign.Left;
				AddSubtitleHandler( h );
			}
			nativeVideo.Play();
		}

		/// <summary>
		/// Stop current playback.
		/// </summary>
		public void Stop()
		{
			nativeVideo.Stop();
		}

		/// <summary>
		/// Pause current playback.
		/// </summary>
		public void Pause()
		{
			nativeVideo.Pause();
		}

		/// <summary>
		/// Video2's own status set, which adds load, decode and audio errors to the playback
		/// changes.
		/// </summary>
		public class StatusEventArgs : EventArgs {
			public enum StatusCode
			{
				Start,
				Stop,
				Pause,
				Resume,
				ErrorLoad,
				ErrorDecode,
				ErrorAudio,
			}

			public readonly StatusCode Code;

			public StatusEventArgs(StatusCode code) {
				Code = code;
			}
		}

		public delegate void StatusEventHandler(object sender, StatusEventArgs ev);

		/// <summary>
		/// Use this to receive notifications when playback status changes.
		/// </summary>
		public event StatusEventHandler StatusChanged;
				
		/// <summary>
		/// Loads a .srt or .sub file for subtitles.
		/// </summary>
		/// <param name="filePath">Path to file.</param>
		public void AddSubtitles( string filePath ) {
			var db = new SubtitleSource();
			db.Init( filePath );
			if ( db.IsValid() ) {
				subtitles.DBs.Add(db);
			}
		}

		/// <summary>
		/// Add custom handler for subtitle events. 
		/// Note that some handlers might add their own display objects, and they will be added as children of this element.
		/// </summary>
		/// <param name="handler">Custom handler.</param>
		public void AddSubtitleHandler( SubtitleHandler handler ) {
			subtitles.Handlers.Add(handler);
			var flashh = handler as FlashSubtitleHandler;
			if ( flashh != null ) {
				flashh.GetDisplayObjects().ForEach( x=>AddChild(x) );
			}
		}

		/// <summary>
		/// Assign an audio track to this video player. Normally videos already contain their own track, 
		/// so use this only when playing null.
		/// </summary>
		/// <param name="audioTrack">Custom track.</param>
		public void SetAudioTrack( IAudioTrack audioTrack ) {
			nativeVideo.SetAudioTrack( audioTrack );
		}

        
		/// <summary>
		/// Each frame, reads the native event list and then, once a play time is known, passes the
		/// subtitles active at that time to every handler.
		/// </summary>
		public unsafe override void Advance( ref TimeSpan dt )
		{
			base.Advance(ref dt);
			
			// The native side returns an array of events ended by an entry with uid Invalid;
			// reading stops there, so that terminator must always be present.
			var eventPtr = (VideoEvent*)nativeVideo.Update();

			for(int i=0; eventPtr[i].uid != VideoEventID.Invalid; i++ ) {
				switch( eventPtr[i].uid ) {
					case VideoEventID.PlaybackStarted:
						// A start clears the old time, so subtitles wait for a fresh Timestamp.
						// Handlers are enabled, which for DefaultSubtitleHandler also clears its
						// text.
						playTime = null;
						subtitles.Handlers.ForEach( x=>x.Enabled = true );
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.Start) );
						break;
					case VideoEventID.PlaybackStopped:
						playTime = null;
						// Disabling handlers on stop hides their output, and with playTime cleared
						// they get no further updates.
						subtitles.Handlers.ForEach( x=>x.Enabled = false );
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.Stop) );
						break;
					case VideoEventID.PlaybackPaused:
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.Pause) );
						break;
					case VideoEventID.PlaybackResumed:
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.Resume) );
						break;
					case VideoEventID.ErrorLoad:
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.ErrorLoad) );
						break;
					case VideoEventID.ErrorDecode:
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.ErrorDecode) );
						break;
					case VideoEventID.ErrorAudio:
						StatusChanged?.Invoke( this, new StatusEventArgs(StatusEventArgs.StatusCode.ErrorAudio) );
						break;
					case VideoEventID.Timestamp:
						// A later Timestamp event in the same batch overwrites an earlier one, so
						// only the last is used.
						playTime = eventPtr[i].timestamp;
						break;
				}
			}

			if( playTime.HasValue ) {
				// Seconds become whole milliseconds by truncation, e.g. 12.3456 s gives 12345 ms.
				long ms = (long)(playTime.Value*1000);

				// FindSubtitlesAt is called once per source per frame, before the handler loop,
				// and that result is handed to every handler.
				var eventsGets = new List<Tuple<IEnumerable<SubtitleEvent>,SubtitleSource>>();
				foreach( var entry in subtitles.DBs ) {
					eventsGets.Add( Tuple.Create(entry.FindSubtitlesAt(ms),entry) );
				}
				
				foreach( var handler in subtitles.Handlers ) {
					// Every handler gets one BeginUpdate, then one Update per source with the
					// source's file name as the ID, then one EndUpdate, in that order.
					// DefaultSubtitleHandler depends on this order to clear, collect and then show
					// its lines.
					handler.BeginUpdate(ms);
					foreach( var source in eventsGets ) {
						handler.Update(source.Item1,source.Item2.Filename);
					}
					handler.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Renders the same way as Video.DoDisplay: it either defers through a DisplayCallback and
		/// displays its children, or draws the native frame directly.
		/// </summary>
		internal override void DoDisplay(System.IntPtr renderHandler, DisplayParams displayParams)
		{
			if ( displayParams.displayCallbackList != null )
			{
				displayParams.displayCallbackList.Add( new DisplayCallback(this, displayParams) );
				base.DoDisplay(renderHandler, displayParams);
			}
			else
			{
				RenderNativeData data = new RenderNativeData();
				data.matrix = displayParams.matrix;
				data.colorTransform = displayParams.colorTransform;
				nativeVideo.Render(renderHandler, data);
			}
		}
		
#region DisplayObject

		/// <summary>
		/// Local rectangle from the origin to the display size, used for hit testing and for the
		/// local bounds.
		/// </summary>
		internal Rectangle Bounds {
			get {
				return new Rectangle(0f, 0f, displaySize.Width, displaySize.Height);
			}
		}

		/// <summary>
		/// Only the video itself can be hit; children such as subtitle text fields are never
		/// returned.
		/// </summary>
		internal override DisplayObject GetTopMost(Vector2 localPos) {
			if (this.Bounds.ContainsPoint(localPos)) {
				return this;
			}
			return null;
		}

		public override Rectangle UpdateLocalBounds() {
			return Bounds;
		}

		public override float Width
		{
			get
			{
				return displaySize.Width;
			}
			set
			{
				// Truncates to int and resizes the native player, keeping the current height.
				SetDisplaySize((int)value, displaySize.Height);
			}
		}

		public override float Height
		{
			get
			{
				return displaySize.Height;
			}
			set
			{
				SetDisplaySize(displaySize.Width, (int)value);
			}
		}
		
#endregion

#region FastAccess
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level > 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}

			switch (token)
			{
				// Bounds is computed, so writes to it are ignored.
				case 8: /*Bounds*/ break;
				case 1: /*StatusChanged */
					StatusChanged = (StatusEventHandler)value;
				break;
				case 2: /*nativeVideo*/
					nativeVideo = (NativeVideo2)value;
				break;
				case 3: /*file*/
					file = (string)value;
				break;
				// displaySize is written here without telling the native player, unlike Width and
				// Height (tokens 9 and 10), which go through SetDisplaySize.
				case 4: /*displaySize*/
					displaySize = (System.Drawing.Size)value;
				break;
				case 5: /*maxFramesToBuffer*/
					maxFramesToBuffer = (int)value;
				break;
				case 6: /*subtitles*/
					subtitles = (VideoSubtitles)value;
				break;
				case 7: /*playTime*/
					playTime = (double?)value;
				break;
				case 9: /*Width */
					Width = (float)value;
				break;
				case 10: /*Height */
					Height = (float)value;
				break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Uses the same tokens as SetFastValue; Width and Height are read back as floats from the
		/// integer size.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level > 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}

			switch (token)
			{
				case 1: /*StatusChanged */
					return this.StatusChanged;
				case 2: /*nativeVideo*/
					return this.nativeVideo;
				case 3: /*file*/
					return this.file;
				case 4: /*displaySize*/
					return this.displaySize;
				case 5: /*maxFramesToBuffer*/
					return this.maxFramesToBuffer;
				case 6: /*subtitles*/
					return this.subtitles;
				case 7: /*playTime*/
					return this.playTime;
				case 8: /*Bounds*/
					return this.Bounds;
				case 9: /*Width */
					return this.Width;
				case 10: /*Height */
					return this.Height;
				default:
					throw new FastAccessException(token);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			// Built on first use under the type lock; the capacity matches the ten entries.
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(10) {{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "StatusChanged"), 1},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "nativeVideo"), 2},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "file"), 3},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "displaySize"), 4},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "maxFramesToBuffer"), 5},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "subtitles"), 6},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "playTime"), 7},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "Bounds"), 8},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "Width"), 9},{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Media.Video2", "Height"), 10}};
			}

			int result;
			// Same lookup as in Video: unknown names go to DisplayObjectContainer one level
			// deeper, and a known token gets the level in bits 24 and up; e.g. Height (10) at
			// level 1 becomes 10 | (1 << 24) = 16777226.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = DisplayObjectContainer.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				result |= level << 24;
			}
			return result;
		}
#endregion

	}
}
