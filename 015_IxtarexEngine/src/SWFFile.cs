/*
 * Wraps a native engine object that loads one Flash (SWF) file and copies its contents into
 * managed objects. The constructor creates the native object, loads the file between
 * MenuManager.BeginLoading and EndLoading, then reads every character definition, symbol name and
 * imported file into the definitions and symbolMapping dictionaries. Most public methods forward
 * to a native export, passing the handle through INativeReference.Self, which throws once the
 * handle is cleared. Dispose raises Disposing before the native object is destroyed, and that
 * handler disposes the definitions, unloads the file and unregisters it from FlashEngine.
 * PreRender brackets the display tree's pre-render between BeginPreRender and EndPreRender.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash;
namespace Ixtarex.Engine
{
	public class SWFFile : IDisposable, INativeReference
	{

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SWFFile_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_load(IntPtr self, string fname);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_Unload(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_GetFPS(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getCharactersCount(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_getCharacterIds(IntPtr self, IntPtr ids);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_getCharacterTypes(IntPtr self, IntPtr types);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getFrameCount(IntPtr self, int id);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getPlaylistEventCount(IntPtr self, Int32 id, Int32 frame);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool SWFFile_getPlaylistEvent(IntPtr self, Int32 id, Int32 frame, Int32 eventNo, IntPtr swf);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool SWFFile_GetFilter(IntPtr self, Int32 id, Int32 frame, Int32 eventNo, Int32 filterIndex, IntPtr data);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getFrameLabelCount(IntPtr self, int id);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_getFrameLabel(IntPtr self, Int32 id, Int32 frame, IntPtr label);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool SWFFile_GetEditTextDefinition(IntPtr self, Int32 id, IntPtr data);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SWFFile_GetBitmapTexture(IntPtr self, Int32 id);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getSymbolCount(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_getSymbols(IntPtr self, IntPtr s);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_getSymbol(IntPtr self, int id, [MarshalAs(UnmanagedType.LPStr)] StringBuilder symb, int length);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 SWFFile_getImportURLCount(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool SWFFile_getImportURL(IntPtr self, Int32 index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder url, int length);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float SWFFile_GetCameraDistance(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_BeginRender(IntPtr self, IntPtr viewport);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_EndRender(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_BeginPreRender(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_EndPreRender(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_ResetGlyphTextureCaches(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_RenderShape(IntPtr self, IntPtr renderHandler, RenderShapeData data);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool SWFFile_HitTest(IntPtr self, IntPtr data);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SWFFile_GetBound(IntPtr self, int id, IntPtr bound);

		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; } }
		[Ixtarex.Templates.TemplateIgnore(true)]
		private IntPtr self;
		protected event Action Disposing;
		
		/// <summary>
		/// When autoDestroy is false the native object belongs to someone else: CloseHandle will
		/// not destruct it, and the finalizer is suppressed so no warning is printed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy=true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy)
				GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The handle is destructed only when this object owns it. Zeroing it afterwards makes a
		/// second call do nothing and makes later Self accesses throw.
		/// </summary>
		void CloseHandle() 
		{ 
			if (self != IntPtr.Zero && autoDestroy ) 
			{
				SWFFile_Destruct(self); 
				self = IntPtr.Zero; 
			}
		}

		void IDisposable.Dispose() 
		{ 
			this.Dispose2(true); 
			GC.SuppressFinalize(this); 
		}
		public void Dispose() 
		{
			((IDisposable) this).Dispose(); 
		}
		bool disposed = false;
		/// <summary>
		/// The disposed flag turns repeated Dispose calls into no-ops. Disposing is raised only
		/// when disposing is true, and it is raised before CloseHandle, so its handlers can still
		/// reach native code through Self.
		/// </summary>
		protected virtual void Dispose2(bool disposing) 
		{
			if (!disposed)
			{
				if (disposing)
					if (Disposing != null) Disposing();
				CloseHandle();
				disposed = true;
			}
		}
		/// <summary>
		/// The finalizer only prints a warning; the native object is released only through Dispose.
		/// </summary>
		~SWFFile() { Console.WriteLine("WARNING: Object of type SWFFile was not disposed"); }

		bool autoDestroy=true;
		/// <summary>
		/// Holds 33 ms until GetSWFDataFromNative replaces it with a value derived from the file's
		/// FPS.
		/// </summary>
		public TimeSpan FrameTime { get; private set; } = SWFFile.DefaultFrameTime;


		public static TimeSpan DefaultFrameTime { get; private set; } = new TimeSpan(0, 0, 0, 0, 33);

		/// <summary>
		/// Resolved from the running GameApplication on every access, not cached.
		/// </summary>
		MenuManager MenuManager { get => GameApplication.Instance.GetSystem<MenuManager>(); }
		/// <summary>
		/// Runs first in the constructor, so every later native call has a handle. A subclass can
		/// override it to create its native object differently.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(SWFFile_Construct());
		}
		public string filename;
		/// <summary>
		/// The order matters: the native object must exist before load, and GetSWFDataFromNative
		/// queries data that exists only after the file has been loaded.
		/// </summary>
		public SWFFile(string file)
		{
			ConstructNative();
			this.filename = file;
			MenuManager.BeginLoading();
			load(file);
			MenuManager.EndLoading();
			GetSWFDataFromNative();
			Disposing += SWFFile_Disposing;

		}

		/// <summary>
		/// Unload goes through Self, so this work relies on the handle still being set, which holds
		/// because Dispose2 raises Disposing before CloseHandle. The work is passed to the
		/// application Context through Send. Afterwards definitions and symbolMapping are null.
		/// </summary>
		private void SWFFile_Disposing()
		{
			GameApplication.Instance.Context.Send(delegate { 
				foreach (var item in definitions.Values)
				{
					item.Dispose();
				}
				Unload();
				FlashEngine.Instance.UnregisterFile(this);
				definitions = null;
				symbolMapping = null;
			},null);
		}
		/// <summary>
		/// If the first pre-render pass fails, the glyph texture caches are reset and the pass is
		/// tried once more. The method returns false only when the second pass also fails. Both
		/// passes run inside a single Begin/EndPreRender pair.
		/// </summary>
		internal bool PreRender(UI.Flash.Display.DisplayObject root)
		{
			bool ok = true;
			BeginPreRender();
			if (!root.PreRender())
			{
				ResetGlyphTextureCaches();
				
				if (!root.PreRender())
				{
					ok = false;
				}
			}
			EndPreRender();
			return ok;
		}

		public void load(string fname)
		{
			IntPtr intPtr = ((INativeReference)this).Self;
			// UTF8StringMarshaler encodes the name into a native buffer, and the string handed to
			// SWFFile_load is rebuilt from that buffer with PtrToStringAnsi. If the marshaler
			// returns IntPtr.Zero, the original string is used as it is. The buffer is released
			// once the native call returns.
			IntPtr ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fname);
			fname = ptr == IntPtr.Zero ? fname : Marshal.PtrToStringAnsi(ptr);
			SWFFile_load(intPtr, fname);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
		}

		public void Unload()
		{
			SWFFile_Unload(((INativeReference)this).Self);
		}

		public Int32 GetFPS()
		{
			return SWFFile_GetFPS(((INativeReference)this).Self);
		}

		public Int32 getCharactersCount()
		{
			return SWFFile_getCharactersCount(((INativeReference)this).Self);
		}

		public void getCharacterIds(IntPtr ids)
		{
			SWFFile_getCharacterIds(((INativeReference)this).Self, ids);
		}

		public void getCharacterTypes(IntPtr types)
		{
			SWFFile_getCharacterTypes(((INativeReference)this).Self, types);
		}

		public Int32 getFrameCount(int id)
		{
			return SWFFile_getFrameCount(((INativeReference)this).Self, id);
		}

		public Int32 getPlaylistEventCount(Int32 id, Int32 frame)
		{
			return SWFFile_getPlaylistEventCount(((INativeReference)this).Self, id, frame);
		}

		public bool getPlaylistEvent(Int32 id, Int32 frame, Int32 eventNo, IntPtr swf)
		{
			return SWFFile_getPlaylistEvent(((INativeReference)this).Self, id, frame, eventNo, swf);
		}

		public bool GetFilter(Int32 id, Int32 frame, Int32 eventNo, Int32 filterIndex, IntPtr data)
		{
			return SWFFile_GetFilter(((INativeReference)this).Self, id, frame, eventNo, filterIndex, data);
		}

		public Int32 getFrameLabelCount(int id)
		{
			return SWFFile_getFrameLabelCount(((INativeReference)this).Self, id);
		}

		public void getFrameLabel(Int32 id, Int32 frame, IntPtr label)
		{
			SWFFile_getFrameLabel(((INativeReference)this).Self, id, frame, label);
		}

		public bool GetEditTextDefinition(Int32 id, IntPtr data)
		{
			return SWFFile_GetEditTextDefinition(((INativeReference)this).Self, id, data);
		}

		public IntPtr GetBitmapTexture(Int32 id)
		{
			return SWFFile_GetBitmapTexture(((INativeReference)this).Self, id);
		}

		public Int32 getSymbolCount()
		{
			return SWFFile_getSymbolCount(((INativeReference)this).Self);
		}

		public void getSymbols(IntPtr s)
		{
			SWFFile_getSymbols(((INativeReference)this).Self, s);
		}

		public void getSymbol(int id, [MarshalAs(UnmanagedType.LPStr)] StringBuilder symb, int length)
		{
			SWFFile_getSymbol(((INativeReference)this).Self, id, symb, length);
		}

		public Int32 getImportURLCount()
		{
			return SWFFile_getImportURLCount(((INativeReference)this).Self);
		}

		public bool getImportURL(Int32 index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder url, int length)
		{
			return SWFFile_getImportURL(((INativeReference)this).Self, index, url, length);
		}

		public float GetCameraDistance()
		{
			return SWFFile_GetCameraDistance(((INativeReference)this).Self);
		}

		public void BeginRender(AxisBox2 viewport)
		{
			IntPtr self = ((INativeReference)this).Self;
			// The viewport parameter is a stack copy, so its address stays fixed without pinning.
			// The pointer is valid only for the duration of the native call.
			unsafe
	    {
        IntPtr viewportPtr = (IntPtr)(&viewport);
			SWFFile_BeginRender(self, viewportPtr);}
		}

		public void EndRender()
		{
			SWFFile_EndRender(((INativeReference)this).Self);
		}

		public void BeginPreRender()
		{
			SWFFile_BeginPreRender(((INativeReference)this).Self);
		}

		public void EndPreRender()
		{
			SWFFile_EndPreRender(((INativeReference)this).Self);
		}

		public void ResetGlyphTextureCaches()
		{
			SWFFile_ResetGlyphTextureCaches(((INativeReference)this).Self);
		}

		public void RenderShape(IntPtr renderHandler, RenderShapeData data)
		{
			SWFFile_RenderShape(((INativeReference)this).Self, renderHandler, data);
		}

		public bool HitTest(IntPtr data)
		{
			return SWFFile_HitTest(((INativeReference)this).Self, data);
		}

		public void GetBound(int id, IntPtr bound)
		{
			SWFFile_GetBound(((INativeReference)this).Self, id, bound);
		}

		public Dictionary<int, CharacterDefinition> definitions;
		public Dictionary<int,string> symbolMapping;
		void GetSWFDataFromNative()
		{
			// Integer division in milliseconds: 30 fps gives 1000/30 = 33 ms, and 24 fps gives 41
			// ms, because the fraction is dropped.
			FrameTime = TimeSpan.FromMilliseconds((1000/GetFPS()));

			definitions = new Dictionary<int, CharacterDefinition>();
			int numCharacters = getCharactersCount();
			// The native side writes ids and types into these pinned arrays, and index x in both
			// arrays refers to the same character.
			int[] characterIDs = new int[numCharacters+1];
			unsafe
	    {
        fixed (int* pt = characterIDs)
	      getCharacterIds(new IntPtr(pt));}
			//Define all characters
			PlaylistData.CharacterDefType[] defTypes = new PlaylistData.CharacterDefType[numCharacters+1];
			unsafe
	    {
        fixed(PlaylistData.CharacterDefType* pt = defTypes)
	      getCharacterTypes(new IntPtr(pt));
      }
      // Four scratch buffers are allocated once and reused for every native struct read in the
      // loop. Each read is copied out with PtrToStructure before the next native call overwrites
      // the buffer, and all four buffers are freed after the loop.
      IntPtr nativePlaylistData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PlaylistData)));
			IntPtr nativeEditTextData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(EditTextDefinitionData)));
			IntPtr nativeFrameLabel = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FrameLabel)));
			IntPtr nativeFilterData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FilterData)));
			for (int x = 0; x < characterIDs.Length; x++)
			{
				int charID = characterIDs[x];
				// Only these five types produce a definition; a character of any other type is
				// skipped, and GetDefinition returns null for its id.
				if (defTypes[x]==PlaylistData.CharacterDefType.MOVIE_DEF)
				{
					int frames = getFrameCount(charID);
					PlaylistData[][] frameData = new PlaylistData[frames][];
					List<UI.Flash.Filters.Filter> filterList = new List<UI.Flash.Filters.Filter>();
					//PopulateFrameData
					for (int frame = 0; frame < frames; frame++)
					{
						int eventCount = getPlaylistEventCount(charID, frame);
						frameData[frame] = new PlaylistData[eventCount];
						for (int eventIdx = 0; eventIdx < eventCount; eventIdx++)
						{
							// When the native call reports failure, a default PlaylistData stands
							// in for that event.
							PlaylistData ply = getPlaylistEvent(charID, frame, eventIdx, nativePlaylistData) ? (PlaylistData)Marshal.PtrToStructure(nativePlaylistData, typeof(PlaylistData)) : new PlaylistData();
							if (ply.filterCount > 0)
							{
								// All filters of one movie clip go into a single list, and
								// filterIndex records where this event's filters start. For
								// example, an event with 2 filters gets index 0 and fills slots
								// 0–1, and the next event with 1 filter gets index 2.
								ply.filterIndex = filterList.Count;
								for (int i = 0; i < ply.filterCount; i++)
								{
									GetFilter(charID, frame, eventIdx, i, nativeFilterData);
									FilterData fdata = (FilterData)Marshal.PtrToStructure(nativeFilterData, typeof(FilterData));
									filterList.Add(UI.Flash.Filters.Filter.Create(fdata));
								}
							}
							frameData[frame][eventIdx] = ply;
						}
					}
					int frameLablesCount = getFrameLabelCount(charID);
					FrameLabel[] labels = new FrameLabel[frameLablesCount];
					for (int x2 = 0; x2 < frameLablesCount; x2++)
					{
						getFrameLabel(charID, x2, nativeFrameLabel);
						labels[x2] = (FrameLabel)Marshal.PtrToStructure(nativeFrameLabel, typeof(FrameLabel));
					}
					List<FrameLabel> frameLabels = new List<FrameLabel>(labels);
					// Labels are sorted by ascending frame number, whatever order the native side
					// returned them in.
					frameLabels.Sort(FrameLabelSorter);        
					labels = frameLabels.ToArray();
					MovieClipDefinition mcdef = new MovieClipDefinition(this,charID,frameData,labels,filterList.ToArray());
					// Dictionary.Add throws ArgumentException if the same character id appears
					// twice.
					definitions.Add(charID, mcdef);
				}
				else if (defTypes[x]==PlaylistData.CharacterDefType.SHAPE_DEF)
				{
					ShapeCharacterDefinition shape = new ShapeCharacterDefinition(this, charID);
					definitions.Add(charID, shape);
				}
				else if (defTypes[x]==PlaylistData.CharacterDefType.EDIT_TEXT_DEF)
				{
					GetEditTextDefinition(charID, nativeEditTextData);
					// The edit-text data is copied from the scratch buffer into a managed struct
					// before the definition is built from it.
					EditTextDefinitionData edit = (EditTextDefinitionData)Marshal.PtrToStructure(nativeEditTextData, typeof(EditTextDefinitionData));
					EditTextDefinition text = new EditTextDefinition(this,edit,charID);
					definitions.Add(charID, text);
				}
				else if (defTypes[x]==PlaylistData.CharacterDefType.BUTTON_DEF)
				{
					ButtonDefinition button = new ButtonDefinition(this, charID);
					definitions.Add(charID, button);
				}
				else if (defTypes[x] == PlaylistData.CharacterDefType.BITMAP_DEF)
				{
					BitmapDefinition bitmap = new BitmapDefinition(this, charID);
					definitions.Add(charID, bitmap);
				}
			}
			//free Resources
			Marshal.FreeHGlobal(nativePlaylistData);
			Marshal.FreeHGlobal(nativeEditTextData);
			Marshal.FreeHGlobal(nativeFrameLabel);
			Marshal.FreeHGlobal(nativeFilterData);
			{
				symbolMapping = new Dictionary<int, string>();
				// Pinning is skipped when there are no symbols, because &symbolIDList[0] would
				// throw IndexOutOfRangeException on an empty array.
				int[] symbolIDList = new int[getSymbolCount()];
				if (symbolIDList.Length > 0)
				{
					unsafe
	        { fixed(int* ptr = &symbolIDList[0])
						getSymbols(new IntPtr(ptr));}
				}
				// One builder is reused for every symbol name and import URL. Its capacity of 255
				// is passed as the length the native side may write.
				var stringBuilder = new StringBuilder(255);
				foreach (var sid in symbolIDList)
				{
					getSymbol(sid, stringBuilder, stringBuilder.Capacity);
					symbolMapping[sid]=stringBuilder.ToString();//cache symbol mappings
					// A symbol name that belongs to a movie clip is looked up as a type name in
					// each ComponentAssemblies assembly in order, and the first match wins. If
					// none matches, Type.GetType is tried, which without an assembly-qualified
					// name searches only the calling assembly and mscorlib. ClassType stays null
					// if the name is still not found.
					if (GetDefinition(sid) is MovieClipDefinition)
					{
						MovieClipDefinition mcd=(MovieClipDefinition)GetDefinition(sid);
						foreach (var assembly in ComponentAssemblies.Assemblies)
						{
							mcd.ClassType = assembly.GetType(stringBuilder.ToString());
							if (mcd.ClassType != null)
								break;
						}
															if(mcd.ClassType==null)
								mcd.ClassType = Type.GetType(stringBuilder.ToString());
					}
				}
				int numImportedFiles = getImportURLCount();
				for (int i = 0; i < numImportedFiles; i++)
				{
					getImportURL(i, stringBuilder, stringBuilder.Capacity);
					// Import paths are resolved relative to this file's directory; for example,
					// "ui/menu.swf" importing "common.swf" requests "ui/common.swf" from
					// FlashEngine.
					var path = System.IO.Path.GetDirectoryName(filename)+"/"+stringBuilder.ToString();
					FlashEngine.Instance.GetFile(path);
				}
			}
		}
		/// <summary>
		/// Subtracting the frame numbers yields a negative value when a comes first, so the sort is
		/// in ascending frame order.
		/// </summary>
		int FrameLabelSorter(FrameLabel a, FrameLabel b)
		{
			return a.frame - b.frame;
		}
		/// <summary>
		/// Hit test of one shape at a point in its local coordinates.
		/// </summary>
		public unsafe bool HitTest(HitTestData data)
		{
			return HitTest(new IntPtr(&data));
		}

		/// <summary>
		/// The native side writes the bounds of character id straight into this stack local through
		/// its address.
		/// </summary>
		public unsafe UI.Flash.Geom.Rectangle GetBound(int id)
		{
			UI.Flash.Geom.Rectangle bound = new UI.Flash.Geom.Rectangle();
			GetBound(id, new IntPtr(&bound));
			return bound;
		}

		/// <summary>
		/// Returns null when the id is unknown or its character type produced no definition.
		/// </summary>
		public CharacterDefinition GetDefinition(int characterID)
		{
			CharacterDefinition def=null;
			definitions.TryGetValue(characterID, out def);
			return def;
		}
	
		public void Render(IntPtr renderHandler ,RenderShapeData data)
		{
			RenderShape(renderHandler,data);
		}
	}
}
