/*
 * Keeps a reusable set of T instances, handing out free ones before creating new ones and tracking
 * each instance's state in a dictionary keyed by the instance itself. A take dequeues from a free
 * queue under a lock on that queue; when the queue is empty, a new instance is created already
 * taken, subject to the hard maximum. A freed instance goes back on the queue, or is destroyed
 * while an excess over the soft maximum remains to be worked off. UpdateBounds, run at
 * construction, on Reset and whenever a size limit changes, clamps the limits, trims free
 * instances above the soft maximum and tops the pool up to the minimum. Instances implementing
 * IPoolable get Init, Take, Free, Recycle and Destroy callbacks at the matching points.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// U is the options value passed to the create delegate, or to T's constructor when no delegate
	/// is set; -1 for the max or soft max means no limit.
	/// </summary>
	public class ObjectPool<T, U> : IDisposable where T : class
	{
		/// <summary>
		/// Poolable is null when T does not implement IPoolable, which skips every lifecycle
		/// callback for that instance.
		/// </summary>
		private class PooledObjectInfo
		{
			public readonly T Instance;
			public readonly IPoolable Poolable;
			public bool Free;
			/// <summary>
			/// Set when an instance is freed, so its next take calls Recycle before Take; freshly
			/// created instances skip Recycle.
			/// </summary>
			public bool NeedReset;

			public PooledObjectInfo(T instance)
			{
				Instance = instance;
				Poolable = instance as IPoolable;
				Free = true;
				NeedReset = false;
			}
		}

		private int minCount;
		private int maxCount;
		private int softMaxCount;
		/// <summary>
		/// Instances still to remove to get down to the soft maximum; set by UpdateBounds and
		/// decremented by every destroy, and while it is positive FreeObject destroys instead of
		/// requeueing.
		/// </summary>
		private int destroyCount;
		
		/// <summary>
		/// Clamped copies of the configured limits; the public size properties return the raw
		/// values.
		/// </summary>
		private int effectiveMin;
		private int effectiveMax;
		private int effectiveSoft;

		private ObjectPoolUsageInfo usageInfo;

		private Queue<PooledObjectInfo> free;
		/// <summary>
		/// Holds every live instance, free or taken, so its count is TotalCount and membership
		/// decides whether FreeObject accepts an instance.
		/// </summary>
		private ConcurrentDictionary<T, PooledObjectInfo> objects;

		public ObjectPool(int minCount, Func<U, T> createInstance, Action<T> destroyInstance = null)
		{
			free = new Queue<PooledObjectInfo>();
			objects = new ConcurrentDictionary<T, PooledObjectInfo>();
			AutoDispose = true;

			this.minCount = minCount;
			this.maxCount = -1;
			this.softMaxCount = -1;
			destroyCount = 0;
			CreateInstance = createInstance;
			DestroyInstance = destroyInstance;
			// With only a minimum given, max and soft are unlimited, so this pre-creates minCount
			// free instances.
			UpdateBounds();
		}

		public ObjectPool(Func<U, T> createInstance, Action<T> destroyInstance = null) : this(0, createInstance, destroyInstance)
		{
		}

		/// <summary>
		/// With no delegate, instances come from a T constructor taking one U argument.
		/// </summary>
		public ObjectPool() : this(0, null, null)
		{
		}

		// Retrieves a free object from the pool or creates one if it's not possible to retrieve one.
		// Returns null if the pool upper limit is reached.
		// Note: the method is thread safe    
		public T TryTakeObject(U instanceCreateOptions = default(U))
		{
			return GetObject(false, instanceCreateOptions);
		}

		// Retrieves a free object from the pool or creates one if it's not possible to retrieve one.
		// An exception will be thrown in case of failure.
		// Note: the method is thread safe
		public T TakeObject(U instanceCreateOptions = default(U))
		{
			return GetObject(true, instanceCreateOptions);
		}

		// Returns a free object from the pool or null.
		// Note: the method is thread safe    
		public T SoftTakeObject()
		{
			// Never creates; statistics are recorded only when a free instance is handed out.
			lock (free)
			{
				if (free.Count > 0)
				{
					// The free and total counts at each take are summed so MemoryEfficiency can
					// average the in-use share.
					usageInfo.AccumulatedTotalFreeCount += free.Count;
					usageInfo.AccumulatedTotalCount += TotalCount;
					usageInfo.TotalTakeCount++;

					PooledObjectInfo info = GrabObject();
					return info.Instance;
				}
				else
				{
					return null;
				}

			}
		}

		// Free an object and put it in the pool. The object will be returned by TakeObject.
		public bool FreeObject(T instance)
		{
			PooledObjectInfo info = GetInfo(instance);
			// Unknown instances and double frees return false without side effects.
			if (info == null || info.Free)
			{
				return false;
			}

			// Example: no max, soft max lowered from 10 to 6 while all 10 are taken gives
			// destroyCount 4, so the next four frees destroy rather than requeue.
			if (destroyCount > 0)
			{
				DestroyObject(info);
				usageInfo.OverSoftDestroyCount++;
			}
			else
			{
				FreeObject(info);
			}

			return true;
		}

		// Remove all objects and recreate min ones
		public void Reset()
		{
			// DestroyAll also clears the statistics; UpdateBounds then recreates the minimum.
			DestroyAll();
			UpdateBounds();
		}


		// Implementation

		private T GetObject(bool throwOnfail, U instanceCreateOptions)
		{
			lock (free)
			{
				if (free.Count > 0)
				{
					usageInfo.AccumulatedTotalFreeCount += free.Count;
					usageInfo.AccumulatedTotalCount += TotalCount;
					usageInfo.TotalTakeCount++;

					PooledObjectInfo info = GrabObject();
					return info.Instance;
				}
			}

			// Creation runs under the lock, so concurrent takes cannot pass the max check
			// together. The new object is created as taken, not queued as free.
			PooledObjectInfo created;
			lock (free)
			{
				created = CreateObject(false, throwOnfail, instanceCreateOptions);
			}
			// Null only when the hard limit is reached and throwOnfail is false; otherwise
			// CreateObject throws.
			T retValue = created == null ? null : created.Instance;

			if (retValue != null)
			{
				usageInfo.OverMinCreateCount++;
				usageInfo.AccumulatedTotalFreeCount += free.Count;
				usageInfo.AccumulatedTotalCount += TotalCount;
				usageInfo.TotalTakeCount++;
			}
			return retValue;
		}


		private PooledObjectInfo CreateObject(bool free, bool throwOnFail, U instanceOptions)
		{
			// Only the hard maximum gates creation; the soft maximum never blocks it.
			if (effectiveMax == -1 || TotalCount < effectiveMax)
			{
				PooledObjectInfo info = new PooledObjectInfo(OnCreateInstance(instanceOptions));
				usageInfo.TotalCreateCount++;
				// True queues the instance as available, as the prefill and replacement callers
				// need; false hands it straight to the caller.
				info.Free = free;
				info.NeedReset = false;

				if (info.Instance == null)
				{
					throw new InvalidOperationException("Can't add null objects in pools. Make sure CreateInstance delegate is not returning null references.");
				}

				if (free)
				{
					lock (this.free)
					{
						this.free.Enqueue(info);
					}
				}

				if (info.Poolable != null)
				{
					info.Poolable.Init();
				}

				// Registration follows Init, so TotalCount and the peak count an instance only
				// once it is set up.
				objects.TryAdd(info.Instance, info);

				if (TotalCount > usageInfo.PeekInstanceCount)
				{
					usageInfo.PeekInstanceCount = TotalCount;
				}

				return info;
			}
			else if (throwOnFail)
			{
				throw new InvalidOperationException(string.Format("Pool upper limit '{0}' reached for object of type '{1}'", MaxSize, typeof(T).FullName));
			}
			else
			{
				usageInfo.OverMaxFailCount++;
				return null;
			}
		}

		PooledObjectInfo GrabObject()
		{
			lock (free)
			{
				// Callers check Count first, since Dequeue throws on an empty queue; re-entering a
				// lock already held is allowed because Monitor locks are reentrant.
				PooledObjectInfo info = free.Dequeue();
				info.Free = false;

				if (info.Poolable != null)
				{
					if (info.NeedReset)
					{
						info.Poolable.Recycle();
					}
					info.Poolable.Take();
				}

				return info;
			}
		}

		void FreeObject(PooledObjectInfo info)
		{
			if (info != null && !info.Free)
			{
				info.Free = true;
				info.NeedReset = true;

				if (info.Poolable != null)
				{
					info.Poolable.Free();

					// An instance that refuses recycling is destroyed at once, and a free
					// replacement is created if that leaves the pool under its minimum.
					if (!info.Poolable.CanRecycle)
					{
						DestroyObject(info);

						if (TotalCount < effectiveMin)
							CreateObject(true, false, default(U));

						info = null;
					}
				}

				if (info != null)
				{
					lock (this.free)
					{
						free.Enqueue(info);
					}
				}
			}
		}

		/// <summary>
		/// Does not touch the free queue, so callers must dequeue or clear first.
		/// </summary>
		void DestroyObject(PooledObjectInfo info)
		{
			if (info != null)
			{
				if (info.Poolable != null)
				{
					info.Poolable.Destroy();
				}

				OnDestroyInstance(info.Instance);
				destroyCount--;
				objects.TryRemove(info.Instance, out info);
			}
		}

		/// <summary>
		/// Example: min 5, max 3, soft unset, with 7 instances of which 2 are free: min clamps to 3
		/// and soft to 3, destroyCount becomes 4, both free instances go now, leaving 2 to go on
		/// later frees, and none are created since 5 exceed the minimum.
		/// </summary>
		void UpdateBounds()
		{
			effectiveMin = minCount;
			effectiveMax = maxCount;
			effectiveSoft = softMaxCount;

			if (effectiveMin < 0)
				effectiveMin = 0;

			if (effectiveMax != -1 && effectiveMin > effectiveMax)
				effectiveMin = effectiveMax;

			if (effectiveSoft == -1)
			{
				effectiveSoft = effectiveMax;
			}
			else if (effectiveSoft < effectiveMin)
			{
				effectiveSoft = effectiveMin;
			}
			else if (effectiveMax != -1 && effectiveSoft > effectiveMax)
			{
				effectiveSoft = effectiveMax;
			}

			if (effectiveSoft != -1)
			{
				destroyCount = this.TotalCount - effectiveSoft;
			}
			else
			{
				destroyCount = 0;
			}

			lock (free)
			{
				int i = Math.Min(destroyCount, free.Count);
				for (int c = 0; c < i; c++)
				{
					DestroyObject(free.Dequeue());
				}
			}

			int j = (effectiveMin - TotalCount);
			for (int c = 0; c < j; c++)
			{
				CreateObject(true, false, default(U));
			}
		}

		/// <summary>
		/// Destroys only free instances, down to the minimum; e.g. 8 total, 5 free and min 4
		/// destroys 4.
		/// </summary>
		public void Clean()
		{
			lock (free)
			{
				int i = Math.Min(TotalCount - effectiveMin, free.Count);
				for (int j = 0; j < i; j++)
				{
					DestroyObject(free.Dequeue());
				}
			}
		}

		void DestroyAll()
		{
			lock (free)
			{
				free.Clear();
			}

			// The values are copied with ToList because DestroyObject removes entries from the
			// dictionary during the loop.
			foreach (PooledObjectInfo info in objects.Values.ToList())
			{
				DestroyObject(info);
			}

			objects.Clear();
			ResetUsage();
		}

		PooledObjectInfo GetInfo(T instance)
		{
			objects.TryGetValue(instance, out PooledObjectInfo info);
			return info;
		}

		public int MinSize
		{
			set
			{
				if (minCount != value)
				{
					minCount = value;
					UpdateBounds();
				}
			}
			get { return minCount; }
		}

		public int SoftMaxSize
		{
			set
			{
				if (softMaxCount != value)
				{
					softMaxCount = value;
					UpdateBounds();
				}
			}
			get { return softMaxCount; }
		}

		public int MaxSize
		{
			set
			{
				if (maxCount != value)
				{
					maxCount = value;
					UpdateBounds();
				}
			}
			get { return maxCount; }
		}

		public bool AutoDispose { set; get; }

		public int TotalCount { get { return objects.Count; } }

		public int FreeCount { get { return free.Count; } }

		public int UsedCount { get { return this.TotalCount - this.FreeCount; } }

		public Func<U, T> CreateInstance { set; get; }

		public Action<T> DestroyInstance { set; get; }

		/// <summary>
		/// Without a delegate, T needs a public constructor accepting the options value.
		/// </summary>
		protected T OnCreateInstance(U instanceOptions)
		{
			if (CreateInstance != null)
			{
				return CreateInstance(instanceOptions);
			}
			else
			{
				return (T)Activator.CreateInstance(typeof(T), new object[] { instanceOptions });
			}
		}

		/// <summary>
		/// The finally block makes auto-dispose run even when the destroy delegate throws.
		/// </summary>
		protected void OnDestroyInstance(T instance)
		{
			try
			{
				if (DestroyInstance != null)
				{
					DestroyInstance(instance);
				}
			}
			finally
			{
				if (AutoDispose)
				{
					if (instance is IDisposable)
					{
						(instance as IDisposable).Dispose();
					}
				}
			}
		}

		public ObjectPoolUsageInfo UsageInfo { get { return usageInfo; } }

		public void ResetUsage()
		{
			usageInfo = new ObjectPoolUsageInfo();
		}

		public void Dispose()
		{
			DestroyAll();
		}

		/// <summary>
		/// Enumerates both free and taken instances.
		/// </summary>
		public IEnumerable<T> AllObjects
		{
			get { return objects.Keys; }
		}
	}

	/// <summary>
	/// A value type, so UsageInfo returns a snapshot copy.
	/// </summary>
	public struct ObjectPoolUsageInfo
	{
		public int TotalCreateCount;
		public int OverMinCreateCount;
		public int OverMaxFailCount;
		public int OverSoftDestroyCount;
		public int PeekInstanceCount; 
		public int TotalTakeCount;
		public long AccumulatedTotalFreeCount;
		public long AccumulatedTotalCount;

		/// <summary>
		/// Share of takes served without creating, e.g. 100 takes and 20 creations give 0.8;
		/// prefill creations count too, and with zero takes the float division gives NaN or
		/// negative infinity.
		/// </summary>
		public float RecyclingEfficiency { get { float fTotalTakeCount = TotalTakeCount; float fTotalCreateCount = TotalCreateCount; return ((fTotalTakeCount - fTotalCreateCount) / fTotalTakeCount); } }
		/// <summary>
		/// Average share in use at take time; e.g. accumulated totals of 50 with 10 free give 0.8.
		/// </summary>
		public float MemoryEfficiency { get { double dAccumulatedTotalCount = AccumulatedTotalCount; return (float)((AccumulatedTotalCount - AccumulatedTotalFreeCount) / dAccumulatedTotalCount); } }
	}
}
