using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;




namespace Game.Utils
{
    ///<summary>
    ///grid data info
    ///<summary>
    public class GridConfigInfo_cl
    {
        ///<summary>
        ///num horizontal cell
        ///<summary>
        public int NumHorizontalCells { get; }


        ///<summary>
        ///num vertical cells
        ///<summary>
        public int NumVerticalCells { get; }


        ///<summary>
        ///cell size
        ///<summary>
        public float CellSize { get; }


        ///<summary>
        ///grid width
        ///<summary>
        public float Width { get; }


        ///<summary>
        ///grid height
        ///<summary>
        public float Height { get; }


        ///<summary>
        ///X axis offset
        ///<summary>
        public float OffsetX { get; }


        ///<summary>
        ///Y axis offset
        ///<summary>
        public float OffsetY { get; }


        ///<summary>
        ///max X axis
        ///<summary>
        public float MaxX { get; }


        ///<summary>
        ///max Y axis
        ///<summary>
        public float MaxY { get; }


        ///<summary>
        ///min X axis
        ///<summary>
        public float MinX { get; }


        ///<summary>
        ///min Y axis
        ///<summary>
        public float MinY { get; }


        ///<summary>
        ///numHorizontalCells : grid horizontal cell count
        ///numVerticalCells : grid vertcial cell count
        ///cellSize : cellsize
        ///offsetX : X axis offset
        ///offsetY : Y axis offset
        ///</summary>
        public GridConfigInfo_cl(int numHorizontalCells, int numVerticalCells, float cellSize, float offsetX, float offsetY)
        {
            NumHorizontalCells = numHorizontalCells;
            NumVerticalCells = numVerticalCells;
            CellSize = cellSize;
            OffsetX = offsetX;
            OffsetY = offsetY;
            // Bounds derive from the cell count and the offset, e.g. 10 cells of 2.5 at offset 5
            // give Width 25, MinX 5 and MaxX 30.
            Width = numHorizontalCells * cellSize;
            Height = numVerticalCells * cellSize;
            MinX = OffsetX;
            MinY = OffsetY;
            MaxX = OffsetX + Width;
            MaxY = OffsetY + Height;
        }
    }



    ///<summary>
    ///transform GridNodeInfo_cl to AabbTile directly
    ///<summary>
    public class GridNodeInfo_cl : AabbTile
    {
        ///<summary>
        ///left-bottom point X
        ///<summary>
        public float MinX { get; set; }

        ///<summary>
        ///left-bottom point Y
        ///<summary>
        public float MinY { get; set; }

        ///<summary>
        ///right-top point X
        ///<summary>
        public float MaxX { get; set; }

        ///<summary>
        ///right-top point Y
        ///<summary>
        public float MaxY { get; set; }


        ///<summary>
        ///if it's position is changed, set true
        ///<summary>
        public bool Dirty { get; set; } = false;


        /// <summary>
        /// A node counts as registered only while its tag equals the current shared tag, so bumping
        /// the shared tag unmarks every node at once without visiting any of them.
        /// </summary>
        public bool IsRegistered()
        {
            return m_iRegisterTag == s_iRegisterTag;
        }
        public void Register()
        {
            m_iRegisterTag = s_iRegisterTag;
        }
        public void Unregister()
        {
            // -1 never matches the shared tag after the first UnregisterAll, because the shared
            // tag only ever increases from -1.
            m_iRegisterTag = -1;
        }
        /// <summary>
        /// Clears all registrations in constant time. Each node keeps its own stale tag, so it
        /// stays unregistered until Register copies the new shared value.
        /// </summary>
        public static void UnregisterAll()
        {
            s_iRegisterTag++;
        }
        long m_iRegisterTag = -1L;
        static long s_iRegisterTag = -1L;
    }



    ///<summary>
    ///2D grid structure with GridCell_cl
    ///<summary>
    public class Grid2D_cl<K, T> where K : class, Grid2D_cl<K, T>.FastAccessId where T : GridNodeInfo_cl
    {
        ///<summary>
        ///grid cell, maintains a book to record the those nodes registered in it.
        ///<summary>
        public class GridCell_cl : AabbTile
        {
            ///<summary>
            ///left-bottom point X
            ///<summary>
            public float MinX { get; }

            ///<summary>
            ///left-bottom point Y
            ///<summary>
            public float MinY { get; }

            ///<summary>
            ///right-top point X
            ///<summary>
            public float MaxX { get; }

            ///<summary>
            ///right-top point Y
            ///<summary>
            public float MaxY { get; }

            /// <summary>
            /// The grid itself never reads or fills this list.
            /// </summary>
            public List<int> RegistrationCellList;

            public GridCell_cl(float minX, float minY, float maxX, float maxY)
            {
                MinX = minX;
                MinY = minY;
                MaxX = maxX;
                MaxY = maxY;
            }
        }



        ///<summary>
        ///indicates wether register cells changed
        ///<summary>
        bool IsCacheDataDirty { set; get; } = true;

        ///<summary>
        ///current object count registered
        ///<summary>
        public int CurrentRegistrationCount => m_cRegistrationCellList.Count;


        ///<summary>
        ///store all registered cells(Tuple)
        ///<summary>
        List<RegistrationCell> m_cRegistrationCellList;
        /// <summary>
        /// Dense copy of the registration list with empty slots removed. It is only valid while
        /// IsCacheDataDirty is false.
        /// </summary>
        RegistrationCell[] m_cRegistrationCellListCache;

        ///<summary>
        ///store all key cells
        ///<summary>
        K[] m_cKeyArrayCache;


        ///<summary>
        ///store grid information
        ///<summary>
        readonly GridConfigInfo_cl GridConfigInfo;

        ///<summary>
        ///record unused id in currentList
        ///because, when unregister some object, it will push id in this stack
        /*for simple, suppose we have 5 list[0,1,2,3,4]
                     we remove 2 and 3, then, 2, 3 will be recorded in stack
                     register 2 more objects in, they pop and reuse the Ids 3 and 2 from this stack */

        ///</summary>
        Stack<int> m_cDisposedIdList = new Stack<int>();



        ///<summary>
        ///grid data
        ///<summary>
        Grid2D_cl<K, T>.GridCell_cl[,] m_cGridCellHxV;





        ///<summary>
        ///gridInfo : basic grid information
        ///<summary>
        public Grid2D_cl(GridConfigInfo_cl gridConfigInfo)
        {
            GridConfigInfo = gridConfigInfo;
            m_cRegistrationCellList = new List<RegistrationCell>();

            ///<summary>
            ///grid initialize
            ///<summary>
            m_cGridCellHxV = new GridCell_cl[gridConfigInfo.NumHorizontalCells, gridConfigInfo.NumVerticalCells];
            IsCacheDataDirty = true;

            float xPos = gridConfigInfo.MinX;
            // Cell [i, j] covers MinX + i*CellSize to one CellSize further on X, and the same for
            // j on Y. With MinX 0 and size 2, cell [3, j] spans X 6 to 8.
            for (int i = 0; i < gridConfigInfo.NumHorizontalCells; i++)
            {
                float yPos = gridConfigInfo.MinY;
                for (int j = 0; j < gridConfigInfo.NumVerticalCells; j++)
                {
                    var next_xPos = xPos + gridConfigInfo.CellSize;
                    var next_yPos = yPos + gridConfigInfo.CellSize;
                    m_cGridCellHxV[i, j] = new GridCell_cl(xPos, yPos, next_xPos, next_yPos);
                    yPos += gridConfigInfo.CellSize;
                }
                xPos += gridConfigInfo.CellSize;
            }
        }

        ///<summary>
        ///cache
        ///<summary>
        void UpdateCacheData()
        {
            // Rebuilds only after Register, Unregister or UnregisterAll, so repeated filters with
            // no changes reuse the same arrays.
            if (IsCacheDataDirty)
            {
                ///<summary>
                ///eliminate "{Unloaded}" object in m_cRegistrationCellList, for access efficiency
                ///<summary>
                m_cRegistrationCellListCache = (from x in m_cRegistrationCellList where x != null select x).ToArray();
                // The key array lines up index for index with the dense cache, not with
                // GridAccessId.
                m_cKeyArrayCache = Array.ConvertAll<RegistrationCell, K>(m_cRegistrationCellListCache, x => x.Item1);
                IsCacheDataDirty = false;
            }
        }




        ///<summary>
        ///build filter list, return those registered keys that are in the given list
        ///<summary>
        public List<K> BuildFilterList(List<K> k)
        {
            // Refresh first, so the keys scanned below match the current registrations.
            UpdateCacheData();

            GraphNodeInfo_cl.UnregisterAll();

            // Every key in k must be registered here. A GridAccessId of -1 or a freed slot fails
            // on the lookup below.
            foreach (var item in k)
            {
                var node = m_cRegistrationCellList[item.GridAccessId].Item2;
                node.Register();
            }

            // The result keeps the order of the registration cache, not the order of k, and lists
            // each key at most once even if k repeats it.
            var filterlist = (from x in m_cKeyArrayCache where m_cRegistrationCellList[x.GridAccessId].Item2.IsRegistered() select x).ToList();

            return filterlist;
        }


        ///<summary>
        ///register one object
        ///<summary>
        public void Register(K k, T t)
        {

            // A key that already has an id is left untouched, so registering twice neither moves
            // it nor replaces its node.
            if (k.GridAccessId == -1)
            {
                // Freed ids are reused first, last freed first, so the list never grows while
                // holes exist.
                if (m_cDisposedIdList.Count() > 0)
                {
                    k.GridAccessId = m_cDisposedIdList.Pop();
                    m_cRegistrationCellList[k.GridAccessId] = new RegistrationCell(k, t);
                }
                else
                {
                    // The list count is the next free index, because ids are handed out densely
                    // from 0.
                    k.GridAccessId = CurrentRegistrationCount;
                    m_cRegistrationCellList.Add(new RegistrationCell(k, t));
                }

                IsCacheDataDirty = true;
                // A new registration always marks its node as changed.
                t.Dirty = true;
            }

        }

        ///<summary>
        ///unregister one object
        ///<summary>
        public void Unregister(K k)
        {
            // The slot is set to null rather than removed, so every other key's GridAccessId keeps
            // pointing at its own entry.
            if (k.GridAccessId > -1)
            {
                m_cRegistrationCellList[k.GridAccessId] = null;
                IsCacheDataDirty = true;
                m_cDisposedIdList.Push(k.GridAccessId);
                k.GridAccessId = -1;
            }
        }

        ///<summary>
        ///unregister evevrything in the grid
        ///<summary>
        public void UnregisterAll()
        {
            // Resets the id of every key still present, so those keys can register again later.
            foreach (var item in m_cRegistrationCellList)
            {
                if (item != null)
                {
                    if (item.Item1.GridAccessId != -1)
                    {
                        m_cDisposedIdList.Push(item.Item1.GridAccessId);
                        item.Item1.GridAccessId = -1;
                    }
                }
            }

            IsCacheDataDirty = true;
            // After clearing, the freed-id stack would point past the end of the list, so it is
            // emptied too and ids restart from 0.
            m_cRegistrationCellList.Clear();
            m_cDisposedIdList.Clear();
        }



        public T GetT(K k)
        {
            // A slot freed by Unregister yields null instead of a node.
            return m_cRegistrationCellList[k.GridAccessId]?.Item2;
        }



        /// <summary>
        /// as the the (k,t) should be int Grid2D
        /// it actually is nullable
        /// </summary>
        public class RegistrationCell
        {
            Tuple<K, T, bool> info;

            public RegistrationCell(K k, T t)
            {
                info = new Tuple<K, T, bool>(k, t, true);
            }
            public void Set(K k, T t)
            {
                info = new Tuple<K, T, bool>(k, t, true);
            }
            public K Item1 => info.Item1;
            public T Item2 => info.Item2;
        }

        /// <summary>
        /// an interface , guarantees every inherit class has a field like K.GridAccessID
        /// it stores the position of the key's cell in Grid2D_cl
        /// </summary>
        public interface FastAccessId
        {
            int GridAccessId { set; get; }
        }
    }
}
