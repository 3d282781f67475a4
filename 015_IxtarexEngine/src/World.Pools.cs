/*
 * Keeps one GameObjectPool per template in a concurrent dictionary and applies sizing policies to
 * them. On level unload, ResetPools unspawns every pool and resets its policy, then CleanPools
 * disposes the pools nothing needs. EnqueuePoolSetup collects size requests that LoadQueuedPools
 * applies later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Templates;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public partial class World
	{
		/// <summary>
		/// Returns null when no pool exists for the template; it never creates one.
		/// </summary>
		public GameObjectPool TryGetGameObjectPool( TObject template )
		{
			GameObjectPool result;
			gameObjectPools.TryGetValue( template, out result );
			return result;
		}

		public GameObjectPool GetGameObjectPool( TObject template)
		{
			return gameObjectPools.GetOrAdd( template, CreateGameObjectPool );
		}

		private GameObjectPool CreateGameObjectPool( TObject template )
		{
			return new GameObjectPool( this, template );
		}

		private void LogGameObjectPools()
		{
			var builder = new StringBuilder();
			foreach ( var pool in gameObjectPools.Values )
			{
				builder.AppendFormat( "Template -> {0}\n", pool.Template.SourceName );
				builder.AppendFormat(
					"   Recycling efficiency = {0:0.0}%  Memory efficiency = {1:0.0}%\n",
					pool.UsageInfo.RecyclingEfficiency * 100,
					pool.UsageInfo.MemoryEfficiency * 100
					);
				builder.AppendFormat( "   Total takes = {0}  Total creates = {1}\n", pool.UsageInfo.TotalTakeCount, pool.UsageInfo.TotalCreateCount );
			}
		}

		/// <summary>
		/// Clearing Mandatory here means a following CleanPools disposes every pool with no used
		/// objects, unless something makes it mandatory again in between.
		/// </summary>
		private void ResetPools()
		{
			foreach ( var pool in gameObjectPools.Values )
			{
				pool.UnspawnAll();
				pool.Mandatory = false;
				pool.MaxSize = -1;
				pool.MinSize = 0;
			}

			ClearPoolSetupQueue();
		}

		private void CleanPools()
		{
			// Iterates a copy because pools are removed from the dictionary inside the loop.
			foreach ( var pool in gameObjectPools.Values.ToList() )
			{
				if ( !pool.Mandatory && pool.UsedCount == 0 )
				{
					GameObjectPool removedPool;
					gameObjectPools.TryRemove( pool.Template, out removedPool );

					pool.Dispose();
				}
				else
				{
					pool.Clean();
				}
			}

			ClearPoolSetupQueue();
		}

		private void DestroyPools()
		{
			foreach ( var pool in gameObjectPools.Values )
			{
				pool.Dispose();
			}

			gameObjectPools.Clear();
			ClearPoolSetupQueue();
		}

		public void EnqueuePoolSetup( TObject template, int increment, int max )
		{
			poolSetupQueue.Add( new PoolSetupInfo { Template = template, Increment = increment, MaxSize = max } );
		}

		public void LoadQueuedPools()
		{
			if ( poolSetupQueue.Count > 0 )
			{
				foreach ( var info in poolSetupQueue )
				{
					var pool = GetGameObjectPool( info.Template );
					// Grows MinSize by the increment, bounded below by the increment and above by
					// the max. For example, MinSize 3, increment 2 and max 4 give 4.
					pool.MinSize = GameMath.Clamp( pool.MinSize + info.Increment, info.Increment, info.MaxSize );
				}

				poolSetupQueue.Clear();
			}
		}

		private void ClearPoolSetupQueue()
		{
			poolSetupQueue.Clear();
		}

		private struct PoolSetupInfo
		{
			public TObject Template;
			public int Increment;
			public int MaxSize;
		}

		private ConcurrentDictionary< TObject, GameObjectPool > gameObjectPools = new ConcurrentDictionary< TObject, GameObjectPool >();
		/// <summary>
		/// Pending setups are discarded by ResetPools, CleanPools and DestroyPools.
		/// </summary>
		private List< PoolSetupInfo > poolSetupQueue = new List< PoolSetupInfo >();
	}
}
