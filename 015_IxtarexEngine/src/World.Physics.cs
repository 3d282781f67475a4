/*
 * Runs the physics step each frame and routes collision queries. UpdatePhysics, called from the
 * frame update, asks a frame regulator how many fixed steps fit the elapsed world time. It raises
 * OnPhysicsUpdate on the method group, then advances the physics component once per step. The
 * query methods either ask the physics component directly or, when SupportsLegacyColliders is set,
 * combine answers from every active ICollisionHandler component.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public partial class World
	{
		private int physicsFrame;

		/// <summary>
		/// The step rate and the per-update step cap come from the game definition, falling back to
		/// 60 and 4 when there is none.
		/// </summary>
		private FrameRegulator physicsFrameRegulator = new FrameRegulator
		{
			FrameRate = GameApplication.Instance.GameDefinition?.GetComponent<GameDefinitionComponent>().PhysicsFramerate ?? 60f,
			MaxFramesPerUpdate = GameApplication.Instance.GameDefinition?.GetComponent<GameDefinitionComponent>().PhysicsMaxFramesPerUpdate ?? 4
		};

		/// <summary>
		/// The physics time simulated during the current update.
		/// </summary>
		public Time PhysicsDeltaTime
		{
			// Nonzero only while UpdatePhysics runs, because physicsFrame is reset afterwards. For
			// example, 2 steps of 1/60 s give OnPhysicsUpdate handlers 1/30 s.
			get { return Time.FromSeconds( physicsFrameRegulator.DeltaTime ) * (float) physicsFrame; }
		}

		private void UpdatePhysics()
		{
			BasePhysics physics = this.GetPhysics();
			// With no enabled physics component nothing below runs, not even the visual debugger
			// refresh.
			if ( physics == null || !physics.Enabled )
			{
				return;
			}

			if ( IsPlaying() )
			{
				// The step count is driven by DeltaTime, which already includes TimeSpeed, so
				// slowing world time also slows physics.
				physicsFrame = physicsFrameRegulator.Update( DeltaTime.Seconds );

				foreach ( var comp in EnumerateGroupComponents( physicsUpdateMethodGroup ) )
				{
					Component.EventsTable.PhysicsUpdate( comp );
				}

				for ( int i = 0; i < physicsFrame; i++ )
				{
					physics.UpdatePhysics( physicsFrameRegulator.DeltaTime );
				}

				physicsFrame = 0;
			}

			// The visual debugger still refreshes while paused or stopped; only loading skips it.
			if ( PlayMode != PlayMode.Loading )
			{
				physics.UpdateVisualDebugger();
			}
		}

		/// <summary>
		/// When true, collision queries go through the active collision handler components instead of the physics system.
		/// </summary>
		public bool SupportsLegacyColliders { get; set; }

		public CollisionResult CollideClosestWithLine( Line3 line, CollisionMask layerMask = CollisionMask.DefaultQuery )
		{
			if ( SupportsLegacyColliders )
			{
				CollisionResult closest = CollisionResult.False;
				foreach ( var handler in EnumerateActiveComponents<ICollisionHandler>() )
				{
					CollisionResult result = handler.CollideClosestWithLine( line, layerMask );
					if ( result.Collided && !IsViewSpace( handler, layerMask ) )
					{
						closest = result;
						// Pulling the line's end to each hit means later handlers can only report
						// closer hits. Once the line has zero length nothing can be closer, so the
						// loop stops.
						line.End = result.CollisionPoint;
						if ( ( line.End - line.Start ).LengthSq == 0f )
						{
							break;
						}
					}
				}

				return closest;
			}

			return ( (ICollisionHandler) this.GetPhysics() ).CollideClosestWithLine( line, layerMask );
		}

		private bool IsViewSpace( ICollisionHandler handler, CollisionMask layerMask )
		{
			var component = (Component) handler;
			// Objects under a ViewspaceComponent are filtered out only for editor queries.
			if ( layerMask == CollisionMask.Editor )
			{
				return component.GameObject.ParentsAndSelf.Any( o => o.GetComponent<ViewspaceComponent>() != null );
			}

			return false;
		}

		public bool CollideAnyWithLine( Line3 line, CollisionMask layerMask = CollisionMask.DefaultQuery )
		{
			if ( SupportsLegacyColliders )
			{
				return EnumerateActiveComponents<ICollisionHandler>()
					.Where( c => !IsViewSpace( c, layerMask ) )
					.Any( c => c.CollideAnyWithLine( line, layerMask ) );
			}

			return ( (ICollisionHandler) this.GetPhysics() ).CollideAnyWithLine( line, layerMask );
		}

		public IEnumerable<CollisionResult> CollideAllWithLine( Line3 line, CollisionMask layerMask = CollisionMask.DefaultQuery )
		{
			if ( SupportsLegacyColliders )
			{
				// Lazy: the handlers are queried only when the caller enumerates the result.
				return EnumerateActiveComponents<ICollisionHandler>()
					.Where( c => !IsViewSpace( c, layerMask ) )
					.SelectMany( c => c.CollideAllWithLine( line, layerMask ) );
			}

			return ( (ICollisionHandler) this.GetPhysics() ).CollideAllWithLine( line, layerMask );
		}

		public IEnumerable<ICollider> CollideWithCollider( ICollider collider )
		{
			if ( SupportsLegacyColliders )
			{
				return EnumerateActiveComponents<ICollisionHandler>().SelectMany( c => c.CollideWithCollider( collider ) );
			}

			return ( (ICollisionHandler) this.GetPhysics() ).CollideWithCollider( collider );
		}

		public CollisionResult CollideClosestWithCollider( ICollider collider, Vector3 displacement )
		{
			if ( SupportsLegacyColliders )
			{
				float closestDistanceSq = float.MaxValue;
				CollisionResult closest = CollisionResult.False;
				foreach ( var handler in EnumerateActiveComponents<ICollisionHandler>() )
				{
					CollisionResult result = handler.CollideClosestWithCollider( collider, displacement );
					if ( result.Collided )
					{
						// Closeness is measured from the collider's current world position, not
						// along the displacement.
						float distanceSq = result.CollisionPoint.DistanceSq( collider.GameObject.WorldPosition );
						if ( distanceSq < closestDistanceSq )
						{
							closest = result;
							closestDistanceSq = distanceSq;
						}
					}
				}

				return closest;
			}

			return ( (ICollisionHandler) this.GetPhysics() ).CollideClosestWithCollider( collider, displacement );
		}
	}
}
