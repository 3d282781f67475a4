using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Components.Graphics._2D;
using Ixtarex.Aspects;

namespace Game.Engine
{
    /*
     * TAG support
     * API:  SetTag()
     *       TallyTag()
     *       IsHighWaterMark()
     *       ResetTagList() 
     *  
     * Usage: Add SetTag() to Part definition file (*EachPart.cs)
     *        Add TallyTag() and IsHighWaterMark to the non-render system before the render system in the pipeline 
     *        Check IsHighWaterMark() before any DoRender in that Render System
     *        Reset with ResetTagList() new geometry cache load
     */
    [ExtendedType]
    public class OptimizedMeshComponent : MeshComponent
    {
        public enum DirtyFlag_e
        {
            E_TagList = 0,
            E_TagOne,
            E_COUNT
        }

        /// <summary>
        /// Hides the base AddPart and records one geometry cache per part. Calls made through a
        /// MeshComponent reference skip this list.
        /// </summary>
        public new MeshPart<T> AddPart<T>(GeometryCache_cl gc, PrimitiveType primitiveType, int vertexCount, int indexCount = 0, Material material = null, MeshOptions options = 0) where T : struct
        {
            MeshPart<T> part = base.AddPart<T>(primitiveType, vertexCount, indexCount, material, options);
            m_cGeometryCacheList.Add(gc);
            return part;
        }

        /// <summary>
        /// Use this instead of ClearParts so the cache list does not outlive its parts.
        /// </summary>
        public void ClearPartsAndGeometryCache()
        {
            base.ClearParts();
            m_cGeometryCacheList.Clear();
        }

        public void ResetTagList()
        {
            int size = base.GetPartCount();
            // With no parts, TAG_ALLOCATION_STEP_SIZE (200) slots are allocated.
            TagList = new bool[size>0?size:TAG_ALLOCATION_STEP_SIZE];    // reallocating is slow, so do it once and initialized
            TagList.Initialize();
        }

        /// <summary>
        /// ResetTagList must run before SetTag or TallyTag, because TagList starts null.
        /// </summary>
        public void SetTag(uint tagId)
        {
            MarkDirty(DirtyFlag_e.E_TagOne);
            // Growth example: with length 200 and tagId 250, the new length is 450 and the old
            // tags are copied over.
            if (tagId >= TagList.Length)
            {
                bool[] old = TagList;
                TagList = new bool[tagId + TAG_ALLOCATION_STEP_SIZE];        // reallocating is slow, so allocate extra
                if (old.Length > 0)
                {
                    TagList.Initialize();
                    old.CopyTo(TagList, 0);
                }
            }
            TagList[tagId] = true;
        }

        public void TallyTag()
        {
            IEnumerable<bool> query = from x in TagList where x == true select x;      // linq not so efficient for short lists
            // Tags are only cleared by ResetTagList, so setting the same tag repeatedly counts
            // once.
            m_iTallyCount = query.Count();
                       
        }

        public bool IsHighWatermark()
        {
            int partSize = base.GetPartCount();

            // Example: with 500 parts, this is true only while fewer than 300 are tagged. With 200
            // or fewer parts it is never true.
            if (m_iTallyCount < partSize - TAG_ALLOCATION_STEP_SIZE)  
            {
                return true;
            }
            return false;
        }

        public void MarkDirty(DirtyFlag_e flag)
        {
            m_dirtyFlagArray[(int)flag] = true;
        }

        public void MarkClean(DirtyFlag_e flag)
        {
            m_dirtyFlagArray[(int)flag] = false; 
        }

        public bool IsDirty(DirtyFlag_e flag)
        {
            return m_dirtyFlagArray[(int)flag];
        }

        /// <summary>
        /// Sets the flag and invalidates every cache. ValidateAllParts only clears the flag and
        /// leaves the caches alone.
        /// </summary>
        public void InvalidateAllParts()
        {
            m_dirtyFlagArray[(int)DirtyFlag_e.E_TagList] = true;
            foreach ( GeometryCache_cl gc in m_cGeometryCacheList )
            {
                gc.InvalidatePart(); 
            }
        }

        public bool IsInvalidateAllParts()
        {
            return m_dirtyFlagArray[(int)DirtyFlag_e.E_TagList];
        }

        public void ValidateAllParts()
        {
            m_dirtyFlagArray[(int)DirtyFlag_e.E_TagList] = false;
        }

        private List<GeometryCache_cl> m_cGeometryCacheList = new List<GeometryCache_cl>();
         private bool[] TagList = null;     // use bool instead of long or Count to keep this light
         private int m_iTallyCount = 0;
         private bool[] m_dirtyFlagArray = new bool[(int)DirtyFlag_e.E_COUNT] ;

         public const int TAG_ALLOCATION_STEP_SIZE = 200;
    }
}
