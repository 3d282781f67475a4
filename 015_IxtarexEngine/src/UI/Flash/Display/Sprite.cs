/*
 * Builds display children from a MovieClipDefinition's per-frame playlist tags and can also own
 * vector Graphics. The constructor resolves the definition, looking it up by the runtime type's
 * full name when none is given, then executes frame 0's tags. Forward execution turns PLACE, MOVE
 * and REPLACE tags into adding, moving or replacing children at a depth, and REMOVE tags into
 * removals. Reverse execution undoes a frame's tags in reverse order. It uses the previous
 * transform stored on MOVE tags, or re-executes the most recent earlier tag that placed the same
 * depth, found by a backward scan over depth and id packed into one int.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class Sprite : DisplayObjectContainer, IFastAccess
    {
        private Graphics graphics;

        /// <summary>
        /// Created on first access, so reading Graphics makes HasGraphics true. HasGraphics tests
        /// for graphics without creating them.
        /// </summary>
        public Graphics Graphics { get { return graphics ?? (graphics = new Graphics(this)); } }

        public bool HasGraphics { get { return graphics != null; } }

        public override void Dispose()
        {
            base.Dispose();

            // Nulled after disposal so that HasGraphics reports false and the display and bounds
            // code skip it.
            if (graphics != null)
            {
                graphics.Dispose();
                graphics = null;
            }
        }

        #region Constructors

        public Sprite() : this(null) { }

        public Sprite(MovieClipDefinition movieDef)
        {
            // This runs as part of any derived constructor, before that constructor's body, so a
            // MovieClip already has frame 0's children when its own constructor body starts.
            InitializeMovieDef(movieDef);
            ExecuteFrameTags(frame: 0);
        }

        #endregion

        #region Playlist

        internal MovieClipDefinition MovieDef { get; set; }

        private void InitializeMovieDef(MovieClipDefinition movieDef)
        {
            MovieDef = movieDef;

            // The as cast yields null for a definition of another kind, so MovieDef can stay null;
            // ExecuteFrameTags and ExecuteFrameTagsReverse then return at once.
            if (MovieDef == null)
            {
                string fullClassName = this.GetType().FullName;
                MovieDef = FlashEngine.Instance.GetDefinition(fullClassName) as MovieClipDefinition;
            }
        }

        protected void ExecuteFrameTags(int frame, bool stateOnly = false)
        {
            // Tags is indexed by frame, and a frame outside it throws from the array access.
            if (MovieDef == null || MovieDef.Tags.Length == 0)
            {
                return;
            }

            // Tags run in their stored order; stateOnly only picks ExecuteState over Execute.
            foreach (PlaylistData tag in MovieDef.Tags[frame])
            {
                if (stateOnly)
                {
                    ExecuteState(tag);
                }
                else
                {
                    Execute(tag);
                }
            }
        }

        protected void ExecuteFrameTagsReverse(int frame)
        {
            if (MovieDef == null || MovieDef.Tags.Length == 0)
            {
                return;
            }

            var tags = MovieDef.Tags[frame];
            // Tags are undone from last to first, so each one is reversed against the state that
            // followed it.
            for (int i = tags.Length - 1; i >= 0; --i)
            {
                ExecuteStateReverse(tags[i], frame);
            }
        }

        protected void Execute(PlaylistData tag)
        {
            // Only PLACE_OBJECT2 and REMOVE tags are handled; any other tag type is skipped.
            switch (tag.type)
            {
                case PlaylistData.TagType.PLACE_OBJECT2_TAG:
                    PlaceObjectExecute(tag);
                    break;
                case PlaylistData.TagType.REMOVE_OBJECT_TAG:
                    RemoveDisplayObject(tag.depth, tag.id);
                    break;
            }
        }

        /// <summary>
        /// Dispatches the same two tag types to the same operations as Execute. GotoFrame uses it
        /// for the frames it skips on the way forward.
        /// </summary>
        protected void ExecuteState(PlaylistData tag)
        {
            switch (tag.type)
            {
                case PlaylistData.TagType.PLACE_OBJECT2_TAG:
                    PlaceObjectExecute(tag);
                    break;
                case PlaylistData.TagType.REMOVE_OBJECT_TAG:
                    Execute(tag);
                    break;
            }
        }

        protected void ExecuteStateReverse(PlaylistData tag, int frame)
        {
            switch (tag.type)
            {
                case PlaylistData.TagType.PLACE_OBJECT2_TAG:
                    PlaceObjectExecuteStateReverse(tag, frame);
                    break;
                case PlaylistData.TagType.REMOVE_OBJECT_TAG:
                    // Reverse execute, so need to create a DisplayObject with this ID and depth if one was
                    // removed - need to find the traverse to find the first previous frame that reused this
                    // depth and ID
                    PlaylistDataPtr previousTag;
                    // Undoing a removal re-executes the latest earlier tag that placed this depth
                    // and id, recreating the object with that tag's transform. If there is no such
                    // tag, nothing is restored.
                    if (FindPreviousReplaceOrAddTag(frame, tag.depth, tag.id, out previousTag))
                    {
                        ExecuteState(MovieDef.Tags[previousTag.frame][previousTag.index]);
                    }
                    break;
            }
        }

        private void PlaceObjectExecute(PlaylistData tag)
        {
            // PLACE adds with replace set and cacheAsBitmap off. MOVE changes only the matrix,
            // color transform, ratio and clip depth of the object at the depth. Other place types
            // do nothing.
            switch (tag.placeType)
            {
                case PlaylistData.PlaceType.PLACE:
                    AddDisplayObject(tag.id, tag.className, tag.GetName(), tag.depth,
                        replace: true, matrix: tag.GetMatrix(), cxform: tag.GetColorTransform(), blendMode: tag.GetBlendMode(), filters: tag.GetFilters(MovieDef), ratio: tag.ratio, clipDepth: tag.clipDepth, cacheAsBitmap: false);
                    break;
                case PlaylistData.PlaceType.MOVE:
                    MoveDisplayObject(tag.depth, matrix: tag.GetMatrix(), cxform: tag.GetColorTransform(), ratio: tag.ratio, clipDepth: tag.clipDepth);
                    break;
                case PlaylistData.PlaceType.REPLACE:
                    ReplaceDisplayObject(tag.id, tag.className, tag.GetName(), tag.depth, matrix: tag.GetMatrix(), cxform: tag.GetColorTransform(), blendMode: tag.GetBlendMode(), filters: tag.GetFilters(MovieDef), ratio: tag.ratio, clipDepth: tag.clipDepth);
                    break;
            }
            return;
        }

        // To undo need to back up to the first frame that had the same ID in the place object tag, and clip depth if not equal to -1
        protected void PlaceObjectExecuteStateReverse(PlaylistData tag, int frame)
        {
            switch (tag.placeType)
            {
                case PlaylistData.PlaceType.PLACE:
                    RemoveDisplayObject(tag.depth, tag.id);
                    break;
                case PlaylistData.PlaceType.MOVE:
                    // MOVE tags store the transform they overwrote, so undoing restores it, while
                    // ratio and clip depth come from this tag.
                    MoveDisplayObject(tag.depth, matrix: tag.GetPreviousMatrix(), cxform: tag.GetPreviousColorTransform(), ratio: tag.ratio, clipDepth: tag.clipDepth);
                    break;
                case PlaylistData.PlaceType.REPLACE:
                    // first remove added in frame then re-add one in target frame if it exists
                    RemoveDisplayObject(tag.depth, tag.id);
                    PlaylistDataPtr previousTag;
                    // An id of -1 becomes 0xffff in the search, which matches any PLACE or REPLACE
                    // at this depth, so the character shown there before the replace is put back.
                    if (FindPreviousReplaceOrAddTag(frame, tag.depth, -1, out previousTag))
                    {
                        ExecuteState(MovieDef.Tags[previousTag.frame][previousTag.index]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Locates one tag as MovieDef.Tags[frame][index].
        /// </summary>
        private struct PlaylistDataPtr
        {
            public int frame;
            public int index;
        };

        // Search backwards from tag and find the to find the first previous frame that had either an ADD or 
        // REPLACE tag that matched the ID/Depth pair
        private bool FindPreviousReplaceOrAddTag(int frame, int depth, int id, out PlaylistDataPtr result)
        {
            // Depth goes in the high 16 bits and id in the low 16, the same packing
            // GetDepthIdOfReplaceOrAddTag uses. Example: depth 3 with id 7 gives 0x00030007.
            int requestedDepthID = (((depth & 0xffff) << 16) | (id & 0xffff));
            // Frames before frame are scanned newest first, and the tags within each frame from
            // last to first, so the first match is the most recent placement.
            for (int iFrame = frame - 1; iFrame >= 0; iFrame--)
            {
                var tags = MovieDef.Tags[iFrame];
                for (int iTag = tags.Length - 1; iTag >= 0; iTag--)
                {
                    int tagDepthID = GetDepthIdOfReplaceOrAddTag(tags[iTag]);
                    // When id's low bits are 0xffff, any placing tag at the depth matches. The !=
                    // -1 check stops a MOVE or REMOVE tag, whose -1 has 0xffff in its high bits,
                    // from matching depth 0xffff.
                    if (tagDepthID == requestedDepthID ||
                        ((id & 0xffff) == 0xffff && tagDepthID != -1 && ((tagDepthID >> 16) & 0xffff) == (depth & 0xffff)))
                    {
                        result.frame = iFrame;
                        result.index = iTag;
                        return true;
                    }
                }
            }
            // An out parameter must be assigned; callers read it only when true is returned.
            result.frame = 0;
            result.index = 0;
            return false;
        }

        // Return value or depth and ID if tag is either a ADD or REPLACE tag, if not return -1
        protected int GetDepthIdOfReplaceOrAddTag(PlaylistData tag)
        {
            PlaylistData.PlaceType placeType = tag.placeType;
            // MOVE and any other place type give -1, which callers treat as no placement.
            if (placeType == PlaylistData.PlaceType.PLACE || placeType == PlaylistData.PlaceType.REPLACE)
            {
                // The tag's own character ID is packed beside the depth.
                int id = tag.id;
                return ((tag.depth & 0xffff) << 16) | (id & 0xffff);

            }
            return -1;
        }

        protected void AddDisplayObject(int characterID, string className, string name, int depth, bool replace, Nullable<Matrix> matrix,
            Nullable<ColorTransform> cxform, BlendMode blendMode, Filters.Filter[] filters, float ratio, int clipDepth, bool cacheAsBitmap)
        {
            CharacterDefinition characterDef = GetCharacterDefinition(characterID, className);

            // If there's an object at the depth where the ID is the same and the name is the same then just
            // call MoveTag instead since we don't actually need to create a new DisplayObject
            DisplayObject childAtDepth = GetDisplayObjectAtDepth(depth);
            // An object already at the depth with the same effective ID (characterID when
            // positive, otherwise the definition's) and the same name is only moved. This keeps
            // its state when a frame's tags are executed again after a loop or goto.
            if (childAtDepth != null && childAtDepth.ID == ((characterID > 0) ? characterID : characterDef.CharacterID) &&
                name == childAtDepth.Name)
            {
                MoveDisplayObject(depth, matrix: matrix, cxform: cxform, ratio: ratio, clipDepth: clipDepth);
                return;
            }

            // A class name takes precedence, and the engine creates that class; otherwise the
            // character definition creates the instance.
            DisplayObject displayObj = (className != null) ? FlashEngine.Instance.CreateDisplayObject(className) : characterDef.CreateInstance();
            displayObj.ID = (characterID > 0) ? characterID : characterDef.CharacterID;
            displayObj.Name = name;
            displayObj.CacheAsBitmap = cacheAsBitmap;

            displayObj.BlendMode = blendMode;
            if (filters != null)
            {
                displayObj.Filters = filters;
            }

            // The overload taking the new object does the insertion at the depth, with replace
            // passed through.
            AddDisplayObject(displayObj, depth, replace, matrix, cxform, blendMode, ratio, clipDepth);
        }

        protected void ReplaceDisplayObject(int characterID, string className, string name, int depth, Nullable<Matrix> matrix,
            Nullable<ColorTransform> cxform, BlendMode blendMode, Filters.Filter[] filters, float ratio, int clipDepth)
        {
            // Unlike AddDisplayObject, there is no reuse check and ID takes characterID as given.
            // Blend mode and cacheAsBitmap are also not set on the new object before it goes to
            // the overload.
            CharacterDefinition characterDef = GetCharacterDefinition(characterID, className);

            DisplayObject displayObj = (className != null) ? FlashEngine.Instance.CreateDisplayObject(className) : characterDef.CreateInstance();
            displayObj.ID = characterID;
            displayObj.Name = name;

            if (filters != null)
            {
                displayObj.Filters = filters;
            }

            ReplaceDisplayObject(displayObj, depth, matrix, cxform, blendMode, ratio, clipDepth);
        }

        protected CharacterDefinition GetCharacterDefinition(int characterID, string className)
        {
            // The character is looked up in this definition's own SWF file first, and by class
            // name in the engine only if that fails; MovieDef must be non-null.
            CharacterDefinition characterDef = MovieDef.SwfFile.GetDefinition(characterID);
            if (characterDef == null)
            {
                characterDef = FlashEngine.Instance.GetDefinition(className);
            }
            return characterDef;
        }

        #endregion

        internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams)
        {
            if (displayParams.displayCallbackList != null)    // edit
            {
                // In edit mode the sprite is queued for a callback only when it has graphics, and
                // base.DoDisplay then handles the children.
                if (graphics != null)
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));

                base.DoDisplay(renderHandler, displayParams);  // only for Edit
            }
            else
            {
                // Outside edit mode only the graphics are drawn here; base.DoDisplay is not called
                // on this path.
                if(graphics != null)
                    graphics.DoDisplay(renderHandler, displayParams);   // Shoudl be same as MC+Shape
            }
        }

        public override Rectangle UpdateLocalBounds()
        {
            Rectangle bounds =  base.UpdateLocalBounds();

            // Graphics bounds that are not valid are left out, so they do not enlarge the result.
            if (graphics != null && graphics.LocalBounds.IsValid)
            {
                bounds.Expand(graphics.LocalBounds);
            }

            return bounds;
        }
    }
}
