/*
 * Builds and caches the vertices and indices for one sprite and uploads them as a part of an
 * OptimizedMeshComponent. The geometry comes either from a fixed quad (four corners, or six when
 * the sprite bends) or from a caller's vertex array drawn as a triangle fan. Each Update* method
 * records in dirty flags when the source has changed, then calls the matching Build* method. That
 * method recomputes the local reference vertices only when the source or the vertex count has
 * changed, and it re-applies the world transform to every target vertex on each call. UpdatePart
 * reads the resulting counts and arrays, so it must run after an UpdateTarget call.
 */
#region Using directives

using System;

using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.Engine;


using Game.Engine;
using Game.Utils;

using Ixtarex.Sequences;



#endregion

namespace Game.Components.Graphics._2D
{
	public class GeometryCache_cl
	{
		private static readonly float MY_SQRT_2 = 1.4142137f;
		private static readonly float MY_SQRT_2_DIV_2 = (MY_SQRT_2 / 2.0f);
		private static readonly float MY_VERT_ISO_RATIO = 0.8660254f;
		/// <summary>
		/// This is about 1.1547. It becomes the Y factor of scaleOn3DSlots, so a sprite one unit
		/// high ends up about 1.1547 units tall in the non-planar paths.
		/// </summary>
		private static readonly float MY_VERT_ISO_RATIO_INV = 1 / MY_VERT_ISO_RATIO;	// 1/Sin(60)
		/// <summary>
		/// These small lifts are added to the Y of the bend position for ground and shadow layers,
		/// with shadow above ground. A sprite that is on both layers gets 0.0075.
		/// </summary>
		private static readonly float HEIGHT_OFFSET_GROUND = 0.0025f;
		private static readonly float HEIGHT_OFFSET_SHADOW = 0.005f;

		/// <summary>
		/// Equals (0.5, 0.5), so the corner tables span -0.5 to 0.5 around the origin.
		/// </summary>
		private static readonly Vector2 CONSTANT_VECTOR2_HALF = new Vector2( 1.0f, 1.0f ) * 0.5f;

		/// <summary>
		/// Six corners in three columns (left, middle, right), each listed top then bottom, with U
		/// values of 0, 0.5 and 1. The middle column at x = 0 is where a bent sprite folds.
		/// </summary>
		private static readonly Tuple<Vector3, Vector2>[]	VCTL_BEND = new Tuple<Vector3, Vector2>[]
		{
			new Tuple<Vector3,Vector2>( new Vector3( -CONSTANT_VECTOR2_HALF.X, CONSTANT_VECTOR2_HALF.Y	, 0.0f ),	new Vector2( 0.0f, 0.0f ) ),
			new Tuple<Vector3,Vector2>( new Vector3( -CONSTANT_VECTOR2_HALF.X, -CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 0.0f, 1.0f ) ),

			new Tuple<Vector3,Vector2>( new Vector3( 0.0f, CONSTANT_VECTOR2_HALF.Y, 0.0f ),					new Vector2( 0.5f, 0.0f ) ),
			new Tuple<Vector3,Vector2>( new Vector3( 0.0f, -CONSTANT_VECTOR2_HALF.Y, 0.0f ),				new Vector2( 0.5f, 1.0f ) ),

			new Tuple<Vector3,Vector2>( new Vector3( CONSTANT_VECTOR2_HALF.X, CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 1.0f, 0.0f ) ),
			new Tuple<Vector3,Vector2>( new Vector3( CONSTANT_VECTOR2_HALF.X, -CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 1.0f, 1.0f ) )
		};

		/// <summary>
		/// The first two triangles use corners 0 to 3 (left half) and the last two use corners 2 to
		/// 5 (right half). They share the middle edge 2-3.
		/// </summary>
		private static readonly ushort[]       ICL_BEND = new ushort[]
		{
			// Setup just in case we refactor mesh component to not check expected size
			2, 0, 1,
			1, 3, 2,
			3, 5, 4,
			4, 2, 3
		};

		/// <summary>
		/// A flat quad with the same corner order: top-left, bottom-left, top-right, bottom-right.
		/// </summary>
		private static readonly Tuple<Vector3, Vector2>[]	VCTL_NO_BEND = new Tuple<Vector3, Vector2>[]
		{
			new Tuple<Vector3,Vector2>( new Vector3( -CONSTANT_VECTOR2_HALF.X, CONSTANT_VECTOR2_HALF.Y	, 0.0f ),	new Vector2( 0.0f, 0.0f ) ),
			new Tuple<Vector3,Vector2>( new Vector3( -CONSTANT_VECTOR2_HALF.X, -CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 0.0f, 1.0f ) ),

			new Tuple<Vector3,Vector2>( new Vector3( CONSTANT_VECTOR2_HALF.X, CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 1.0f, 0.0f ) ),
			new Tuple<Vector3,Vector2>( new Vector3( CONSTANT_VECTOR2_HALF.X, -CONSTANT_VECTOR2_HALF.Y, 0.0f ),	new Vector2( 1.0f, 1.0f ) )
		};

		/// <summary>
		/// Two triangles that share the diagonal from corner 1 to corner 2.
		/// </summary>
		private static readonly ushort[]      ICL_NO_BEND = new ushort[]
		{
			// Setup just in case we refactor mesh component to not check expected size
			2, 0, 1,
			1, 3, 2
		};

		/// <summary>
		/// Each value indexes m_dirtyFlagArray, and E_COUNT sets its size, so E_COUNT must stay
		/// last.
		/// </summary>
		public enum DirtyFlag_e
		{
			E_ForceAll = 0,
			E_VertexSource,
			E_VertexTarget,
			E_ConvexHull,
			E_MeshComponent,
			E_BuildPart,
			E_UpdatePart,

			E_COUNT
		}

		/// <summary>
		/// Remembers which Update method ran last, so that switching sources forces the reference
		/// vertices to be rebuilt.
		/// </summary>
		private enum EnumVertexSource
		{
			From_Quad = 0,
			From_Dictionary = 1
		}

		/// <summary>
		/// Reference vertices hold positions after flip, scale, center offset and rotation, but
		/// before the world transform. Target vertices hold the world-space result plus UVs and
		/// pivot/scale, and they are what gets uploaded.
		/// </summary>
		public Vertex[]			ReferenceVertexArray = null;
		public Vertex[]			TargetVertexArray = null;
		public ushort[]			TargetIndexArray = null;
		/// <summary>
		/// The array last passed to UpdateTargetFromDictionary. It is compared by reference only.
		/// </summary>
		private VertexPT[]		m_lastVertexArray = null;

		public OptimizedMeshComponent m_lastMeshComponent = null;
		/// <summary>
		/// -1 means no part exists. Otherwise it is the mesh component's part count just before
		/// this part was added.
		/// </summary>
		public int PartId = -1;

		private EnumVertexSource m_lastVertexSource = EnumVertexSource.From_Quad;

		private int m_iTriangleCount = 0;
		private int m_iVertexCount = 0;
		private int m_iIndexCount = 0;

		/// <summary>
		/// Set by BuildPart and cleared by InvalidatePart. It stays null if AddPart returns null.
		/// </summary>
		private MeshPart<Vertex> m_part = null;

		private bool[] m_dirtyFlagArray = new bool[(int)DirtyFlag_e.E_COUNT];


		/// <summary>
		/// Every flag starts dirty, so the first update builds the vertices, adds a part and
		/// uploads the data.
		/// </summary>
		public GeometryCache_cl()
		{
			for ( int i = 0; i < m_dirtyFlagArray.Length; ++i )
			{
				m_dirtyFlagArray[i] = true;
			}
		}

		/// <summary>
		/// When called directly, this method recomputes reference vertices only if the corner count
		/// changed or E_VertexSource is already dirty. UpdateTargetFromQuad sets that flag when the
		/// previous source was a dictionary.
		/// </summary>
		public void	BuildTargetFromQuad( Quaternion rotation, GameObject go, GameObject bone, SpriteBaseComponent sbc )
		{
			// We need these two parts because, for dynamically allocated sprites like in Trigger prop, the dictionary approach takes precedence
			Tuple<Vector3,Vector2>[]	currentCornerList = sbc.IsBend == true ? VCTL_BEND : VCTL_NO_BEND;
			// Toggling IsBend switches both tables together, so the vertex count moves between 6
			// and 4.
			ushort[]		currentIndexList = sbc.IsBend == true ? ICL_BEND : ICL_NO_BEND;

			int previousVertexCount = m_iVertexCount;
			// Three indices per triangle: 4 triangles when bent, 2 when flat.
			m_iTriangleCount = currentIndexList.Length / 3;
			m_iVertexCount = currentCornerList.Length;
			m_iIndexCount = currentIndexList.Length;

			// True on the very first call, because the count starts at 0, and whenever the count
			// changes, for example 6 to 4 when the sprite stops bending.
			bool isFirstBuild = (previousVertexCount != m_iVertexCount);
			if ( isFirstBuild == true || IsDirty( DirtyFlag_e.E_VertexSource ) == true )
			{
				// The new arrays no longer match the sizes of the existing mesh part, so
				// UpdatePart must add a new one.
				MarkDirty( DirtyFlag_e.E_BuildPart );
				ReferenceVertexArray = new Vertex[m_iVertexCount];
				TargetVertexArray = new Vertex[m_iVertexCount];
				TargetIndexArray = new ushort[m_iIndexCount];
				for ( int i = 0; i < m_iIndexCount; ++i )
				{
					TargetIndexArray[i] = currentIndexList[i];
				}
			}

			Vector3			previousTargetWorldPosition = bone == null ? go.WorldPosition : bone.WorldPosition;
			Matrix4			transformMatrix = bone == null ? go.GetWorldTransformMatrix() : bone.GetWorldTransformMatrix();
			// With a bone, its world matrix carries the orientation and the rotation argument is
			// ignored.
			Matrix4			fpsTransformMatrix = bone == null ? Matrix4.FromQuaternion( rotation ) : Matrix4.Identity;
			Vector3			offset = -sbc.CenterOffset * 0.5f;
			Vector3			scaleOn3DSlots = new Vector3( 1.0f, MY_VERT_ISO_RATIO_INV, 1.0f );
			// The direction a bent corner moves for each unit of its horizontal distance from the
			// center: 0.5 in Y and 1 in Z.
			Vector3			cylinderPositionOffset = new Vector3(0.0f, 0.5f, 1.0f);

			// Flip, scale, center offset, planar mode and rotation are read only inside this
			// block. Changes to them show up only after E_VertexSource is marked dirty or the
			// vertex count changes.
			if ( isFirstBuild == true || IsDirty( DirtyFlag_e.E_VertexSource ) == true )
			{
				for ( int i = 0; i < m_iVertexCount; ++i )
				{
					ref Vertex	refV = ref ReferenceVertexArray[i];
					ref Vertex	tgtV = ref TargetVertexArray[i];
					
					Vector3		flipModifiers = new Vector3( sbc.FlipH ? -1.0f : 1.0f, sbc.FlipV ? -1.0f : 1.0f, 1.0f );
					// For example, the top-left corner (-0.5, 0.5, 0) shifted by 0.5 in Y becomes
					// (-0.5, 1, 0), so the quad spans y from 0 to 1 and is anchored at its bottom
					// edge. FlipH turns that into (0.5, 1, 0) before the offset is added.
					Vector3		normalizedCornerPosition = ( currentCornerList[i].Item1 + new Vector3( 0.0f, 0.5f, 0.0f) ) * flipModifiers + offset;
					Vector3		worldCornerPosition = normalizedCornerPosition * sbc.Scale;

					Vector3		finalLocalPosition;
					if ( sbc.IsPlanarUp == true )
					{
						// Planar sprites lie flat: height moves into -Z and is doubled. For
						// example, y = 1 at scale 1 gives z = -2.
						finalLocalPosition.X = worldCornerPosition.X;
						finalLocalPosition.Y = worldCornerPosition.Z;
						finalLocalPosition.Z = -worldCornerPosition.Y * 2;
					}
					else if ( bone != null )
					{
						// Bone-attached sprites also swap Y and Z, but they stretch height by the
						// iso factor instead of 2.
						finalLocalPosition.X = worldCornerPosition.X;
						finalLocalPosition.Y = worldCornerPosition.Z;
						finalLocalPosition.Z = -worldCornerPosition.Y * scaleOn3DSlots.Y;	// Only applied for 3D sprites returned by animation sets
					}
					else
					{
						// The default path stays upright in the XY plane, with Y stretched by
						// about 1.1547.
						finalLocalPosition = worldCornerPosition * scaleOn3DSlots;
					}

					// Using w = 1 makes the rotation act on a point; XYZ then drops w.
					Vector4 	v4FinalLocalPosition = fpsTransformMatrix * new Vector4( finalLocalPosition, 1.0f );

					refV.Position = v4FinalLocalPosition.XYZ;

					//////////////////////////////////////////////////////
					// Compute bend position
					
					if ( sbc.RequiresBendPosition == true )
					{
						// If the sprite is neither ground/shadow nor bent, the bend position stays
						// at the origin.
						Vector3			finalBendPosition = new Vector3();
						if ( sbc.IsLayerGroundOrShadow == true )
						{
							finalBendPosition = finalLocalPosition; // Mesh bend applies offset in opposite direction
							finalBendPosition.Y +=  ( sbc.IsLayerGround ? HEIGHT_OFFSET_GROUND : 0.0f ) + ( sbc.IsLayerShadow ? HEIGHT_OFFSET_SHADOW : 0.0f );
						}
						else if ( sbc.IsBend == true )
						{
							// For example, at x = 0.5 and scale 2 the corner's X is 1. With
							// IsBendOut it moves by -0.5 in Y and -1 in Z, or the same amounts
							// positively otherwise. Middle-column corners at x = 0 do not move,
							// which produces the fold.
							float		bendHorizontalOffset = Math.Abs( worldCornerPosition.X );
							Vector3		bendWorldPosition = sbc.IsBendOut ? worldCornerPosition - cylinderPositionOffset * bendHorizontalOffset : worldCornerPosition + cylinderPositionOffset * bendHorizontalOffset;
							if ( bone != null )
							{
								finalBendPosition.X = bendWorldPosition.X;
								finalBendPosition.Y = bendWorldPosition.Z;
								finalBendPosition.Z = -bendWorldPosition.Y * scaleOn3DSlots.Y;	// Only applied for 3D sprites returned by animation sets
							}
							else
							{
								finalBendPosition = bendWorldPosition * scaleOn3DSlots;
							}
						}

						// The bend position is kept as a Vector4 with w = 1, so the per-call pass
						// can multiply it directly.
						Vector4 	v4FinalBendPosition = fpsTransformMatrix * new Vector4( finalBendPosition, 1.0f );
						refV.BendPosition = v4FinalBendPosition;
					}

					//////////////////////////////////////////////////////

					tgtV.Texture = currentCornerList[i].Item2;
				}

				// UVs are written straight into TargetVertexArray above and kept across calls,
				// because the per-call pass below never touches Texture.
				MarkClean( DirtyFlag_e.E_VertexSource );
			}

			// Update references for vertices :)
			for ( int i = 0; i < m_iVertexCount; ++i )
			{
				// This runs on every call: each vertex is re-transformed from its reference by the
				// current world matrix, so moving the object costs only this loop.
				ref Vertex	refV = ref ReferenceVertexArray[i];
				ref Vertex	tgtV = ref TargetVertexArray[i];
				
				Vector4 	v4TargetReferencedPosition = transformMatrix * new Vector4( refV.Position, 1.0f );
				tgtV.Position = v4TargetReferencedPosition.XYZ;
				
				if ( sbc.RequiresBendPosition == true )
				{
					Vector4		v4TargetReferencedBendPosition = transformMatrix * refV.BendPosition;
					tgtV.BendPosition = v4TargetReferencedBendPosition;
				}
				else
				{
					tgtV.BendPosition = v4TargetReferencedPosition;	// Shouldn't matter
				}

				// Pivot and Scale
				if ( sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.Ground_Reflect ||
					sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.AlphaTest_Shiny )
				{
					// On these two reflective layers, the pivot XYZ carries ReflectionMultiplier
					// instead of a world position.
					tgtV.PivotXYZ_ScaleW.XYZ = sbc.ReflectionMultiplier;
				}
				else
				{
					tgtV.PivotXYZ_ScaleW.XYZ = previousTargetWorldPosition;
				}

				// Gold, Silver and Bronze replace the scale in W with fixed values of 0.125, 0.375
				// and 0.625. Any other non-None value is not matched, so W keeps whatever it held
				// before.
				if ( sbc.ColorMap != SpriteBaseComponent.ColorMap_e.None )
				{
					switch( sbc.ColorMap )
					{
					case SpriteBaseComponent.ColorMap_e.None:
						tgtV.PivotXYZ_ScaleW.W = sbc.Scale;
						break;
					case SpriteBaseComponent.ColorMap_e.Gold:
						tgtV.PivotXYZ_ScaleW.W = 0.125f;
						break;
					case SpriteBaseComponent.ColorMap_e.Silver:
						tgtV.PivotXYZ_ScaleW.W = 0.375f;
						break;
					case SpriteBaseComponent.ColorMap_e.Bronze:
						tgtV.PivotXYZ_ScaleW.W = 0.625f;
						break;
					}
				}
				else
				{
					tgtV.PivotXYZ_ScaleW.W = sbc.Scale;
				}
			}

			MarkClean( DirtyFlag_e.E_VertexTarget );
			// This tells the next UpdatePart call to upload the target arrays.
			MarkDirty( DirtyFlag_e.E_UpdatePart );
		}

		/// <summary>
		/// A switch from a dictionary forces a rebuild even when the vertex counts match, for
		/// example after a four-vertex dictionary array.
		/// </summary>
		public void UpdateTargetFromQuad( Quaternion rotation, GameObject go, GameObject bone, SpriteBaseComponent sbc )
		{
			if ( m_lastVertexSource != EnumVertexSource.From_Quad )
			{
				m_lastVertexSource = EnumVertexSource.From_Quad;
				MarkDirty( DirtyFlag_e.E_VertexSource );
			}

			BuildTargetFromQuad( rotation, go, bone, sbc );
		}

		/// <summary>
		/// Follows the same two passes as BuildTargetFromQuad, but positions and UVs come from
		/// vertexArray, positions are used without the 0.5 Y shift, and the indices form a fan
		/// around vertex 0.
		/// </summary>
		public void	BuildTargetFromDictionary( VertexPT[] vertexArray, Quaternion rotation, GameObject go, GameObject bone, SpriteBaseComponent sbc )
		{
			int previousVertexCount = m_iVertexCount;

			m_iVertexCount = vertexArray.GetLength(0);
			// A fan of n vertices has n - 2 triangles. For example, 5 vertices give 3 triangles
			// and 9 indices; 2 vertices give none.
			m_iTriangleCount = m_iVertexCount - 2;

			m_iIndexCount = (ushort)( m_iTriangleCount * 3 );

			bool isFirstBuild = (previousVertexCount != m_iVertexCount);
			if ( isFirstBuild == true || IsDirty( DirtyFlag_e.E_VertexSource ) == true )
			{
				MarkDirty( DirtyFlag_e.E_BuildPart );
				ReferenceVertexArray = new Vertex[m_iVertexCount];
				TargetVertexArray = new Vertex[m_iVertexCount];
				TargetIndexArray = new ushort[m_iIndexCount];
				for ( int triCount = 0; triCount < m_iTriangleCount; ++triCount )
				{
					// Each triangle is (0, k+1, k+2). For 5 vertices that gives 0,1,2 then 0,2,3
					// then 0,3,4.
					int midx = triCount * 3;
					TargetIndexArray[midx] = 0;
					TargetIndexArray[midx + 1] = (ushort)(triCount + 1);
					TargetIndexArray[midx + 2] = (ushort)(triCount + 2);
				}
			}

			Vector3		previousTargetWorldPosition = bone == null ? go.WorldPosition : bone.WorldPosition;
			Matrix4		transformMatrix = bone == null ? go.GetWorldTransformMatrix() : bone.GetWorldTransformMatrix();
			Matrix4		fpsTransformMatrix = bone == null ? Matrix4.FromQuaternion( rotation ) : Matrix4.Identity;
			Vector3		offset = -sbc.CenterOffset * 0.5f;
			Vector3		scaleOn3DSlots = new Vector3( 1.0f, MY_VERT_ISO_RATIO_INV, 1.0f );

			Vector3		cylinderPositionOffset = new Vector3(0.0f, 0.5f, 1.0f);

			if ( isFirstBuild == true || IsDirty( DirtyFlag_e.E_VertexSource ) == true )
			{
				for ( int i = 0; i < m_iVertexCount; ++i )
				{
					ref Vertex	refV = ref ReferenceVertexArray[i];
					ref Vertex	tgtV = ref TargetVertexArray[i];
					
					Vector3		flipModifiers = new Vector3( sbc.FlipH ? -1.0f : 1.0f, sbc.FlipV ? -1.0f : 1.0f, 1.0f );
					Vector3		normalizedCornerPosition = ( vertexArray[i].Position * flipModifiers + offset );
					Vector3		worldCornerPosition = normalizedCornerPosition * sbc.Scale;

					Vector3		finalLocalPosition;
					if ( sbc.IsPlanarUp == true )
					{
						finalLocalPosition.X = worldCornerPosition.X;
						finalLocalPosition.Y = worldCornerPosition.Z;
						finalLocalPosition.Z = -worldCornerPosition.Y * 2;
					}
					else if ( bone != null )
					{
						finalLocalPosition.X = worldCornerPosition.X;
						finalLocalPosition.Y = worldCornerPosition.Z;
						finalLocalPosition.Z = -worldCornerPosition.Y * scaleOn3DSlots.Y;	// Only applied for 3D sprites returned by animation sets
					}
					else
					{
						finalLocalPosition = worldCornerPosition * scaleOn3DSlots;
					}

					Vector4 	v4FinalLocalPosition = fpsTransformMatrix * new Vector4( finalLocalPosition, 1.0f );

					refV.Position = v4FinalLocalPosition.XYZ;

					//////////////////////////////////////////////////////
					// Compute bend position
					
					if ( sbc.RequiresBendPosition == true )
					{
						Vector3			finalBendPosition = new Vector3();
						if ( sbc.IsLayerGroundOrShadow == true )
						{
							finalBendPosition = finalLocalPosition; // Mesh bend applies offset in opposite direction
							finalBendPosition.Y +=  ( sbc.IsLayerGround ? HEIGHT_OFFSET_GROUND : 0.0f ) + ( sbc.IsLayerShadow ? HEIGHT_OFFSET_SHADOW : 0.0f );
						}
						else if ( sbc.IsBend == true )
						{
							float		bendHorizontalOffset = Math.Abs( worldCornerPosition.X );
							Vector3		bendWorldPosition = sbc.IsBendOut ? worldCornerPosition - cylinderPositionOffset * bendHorizontalOffset : worldCornerPosition + cylinderPositionOffset * bendHorizontalOffset;
							if ( bone != null )
							{
								finalBendPosition.X = bendWorldPosition.X;
								finalBendPosition.Y = bendWorldPosition.Z;
								finalBendPosition.Z = -bendWorldPosition.Y * scaleOn3DSlots.Y;	// Only applied for 3D sprites returned by animation sets
							}
							else
							{
								finalBendPosition = bendWorldPosition * scaleOn3DSlots;
							}
						}

						Vector4 	v4FinalBendPosition = fpsTransformMatrix * new Vector4( finalBendPosition, 1.0f );
						refV.BendPosition = v4FinalBendPosition;
					}

					//////////////////////////////////////////////////////

					tgtV.Texture = vertexArray[i].Texture;
				}

				MarkClean( DirtyFlag_e.E_VertexSource );
			}

			// Update references for vertices :)
			for ( int i = 0; i < m_iVertexCount; ++i )
			{
				ref Vertex	refV = ref ReferenceVertexArray[i];
				ref Vertex	tgtV = ref TargetVertexArray[i];
				
				Vector4 	v4TargetReferencedPosition = transformMatrix * new Vector4( refV.Position, 1.0f );
				
				tgtV.Position = v4TargetReferencedPosition.XYZ;
				
				if ( sbc.RequiresBendPosition == true )
				{
					Vector4		v4TargetReferencedBendPosition = transformMatrix * refV.BendPosition;
					tgtV.BendPosition = v4TargetReferencedBendPosition;
				}
				else
				{
					tgtV.BendPosition = v4TargetReferencedPosition;
				}

				// Pivot and Scale
				if ( sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.Ground_Reflect ||
					sbc.CurrentRenderLayer == SpriteBaseComponent.SpriteRenderLayer.AlphaTest_Shiny )
				{
					tgtV.PivotXYZ_ScaleW.XYZ = sbc.ReflectionMultiplier;
				}
				else
				{
					tgtV.PivotXYZ_ScaleW.XYZ = previousTargetWorldPosition;
				}

				if ( sbc.ColorMap != SpriteBaseComponent.ColorMap_e.None )
				{
					switch( sbc.ColorMap )
					{
					case SpriteBaseComponent.ColorMap_e.None:
						tgtV.PivotXYZ_ScaleW.W = sbc.Scale;
						break;
					case SpriteBaseComponent.ColorMap_e.Gold:
						tgtV.PivotXYZ_ScaleW.W = 0.125f;
						break;
					case SpriteBaseComponent.ColorMap_e.Silver:
						tgtV.PivotXYZ_ScaleW.W = 0.375f;
						break;
					case SpriteBaseComponent.ColorMap_e.Bronze:
						tgtV.PivotXYZ_ScaleW.W = 0.625f;
						break;
					}
				}
				else
				{
					tgtV.PivotXYZ_ScaleW.W = sbc.Scale;
				}
			}

			MarkClean( DirtyFlag_e.E_VertexTarget );
			MarkDirty( DirtyFlag_e.E_UpdatePart );
		}

		/// <summary>
		/// The array is compared by reference, so editing the same array in place does not trigger
		/// a rebuild unless the caller marks E_VertexSource dirty.
		/// </summary>
		public void UpdateTargetFromDictionary( VertexPT[] vertexArray, Quaternion rotation, GameObject go, GameObject bone, SpriteBaseComponent sbc )
		{
			if ( m_lastVertexSource != EnumVertexSource.From_Dictionary )
			{
				m_lastVertexSource = EnumVertexSource.From_Dictionary;
				MarkDirty( DirtyFlag_e.E_VertexSource );
			}

			if ( m_lastVertexArray != vertexArray )
			{
				m_lastVertexArray = vertexArray;
				MarkDirty( DirtyFlag_e.E_VertexSource );
			}

			BuildTargetFromDictionary( vertexArray, rotation, go, bone, sbc );
		}

		/// <summary>
		/// Adds a new part sized from the current counts. If AddPart returns null, PartId stays -1
		/// and the next UpdatePart call tries again.
		/// </summary>
		public void	BuildPart( OptimizedMeshComponent meshComponent, Material mat )
		{
			int previousPartCount = meshComponent.GetPartCount();

			m_part = (MeshPart<Vertex>)meshComponent.AddPart<Vertex>( Ixtarex.Engine.PrimitiveType.TriangleList, m_iVertexCount, m_iIndexCount, mat, MeshOptions.None );

			PartId = -1;
			if ( m_part != null )
			{
				PartId = previousPartCount;
				// Set to the triangle count: 4 when bent, 2 when flat, or n - 2 for a fan.
				m_part.PrimitiveCount = this.TriangleCount;
			}

			// This makes a freshly added part receive its data in the same UpdatePart call.
			MarkDirty( DirtyFlag_e.E_UpdatePart );
		}
		
		/// <summary>
		/// The steps run in order: add a part if needed, upload the arrays if they changed, tag the
		/// component, then clear the flags.
		/// </summary>
		public void	UpdatePart( OptimizedMeshComponent meshComponent, Material mat )
		{
			if ( m_lastMeshComponent != meshComponent )
			{
				m_lastMeshComponent = meshComponent;
				MarkDirty( DirtyFlag_e.E_MeshComponent );
			}

			// A new part is needed when the arrays were reallocated, the mesh component changed,
			// InvalidateAll was called, or no part exists yet.
			bool	needsPartRebuild = 	IsDirty( DirtyFlag_e.E_BuildPart ) == true ||
										IsDirty( DirtyFlag_e.E_MeshComponent ) == true ||
										IsDirty( DirtyFlag_e.E_ForceAll ) == true ||
										PartId == -1;

			if ( needsPartRebuild == true )
			{
				BuildPart( meshComponent, mat );
				MarkClean( DirtyFlag_e.E_BuildPart );
			}

			if ( IsDirty( DirtyFlag_e.E_UpdatePart ) == true && m_part != null )
			{
				// Skipped when AddPart returned null; the part is rebuilt on a later call.
				m_part.SetVertices( TargetVertexArray, MeshVertexOptions.None );
				m_part.SetIndices( TargetIndexArray, MeshIndexOptions.E_NoOptimize );
			}

			if ( PartId > -1 )
			{
				// The component is tagged only while a part exists, so -1 is never cast to uint.
				meshComponent.SetTag( (uint)PartId );
			}

			// E_BuildPart is cleared only inside the rebuild branch above, so a failed or skipped
			// rebuild keeps it set.
			MarkClean( DirtyFlag_e.E_ForceAll );
			MarkClean( DirtyFlag_e.E_UpdatePart );
			MarkClean( DirtyFlag_e.E_MeshComponent );
			MarkClean( DirtyFlag_e.E_UpdatePart );
		}

		public int TriangleCount
		{
			get { return m_iTriangleCount; }
		}

		public int VertexCount
		{
			get { return m_iVertexCount; }
		}

		public int IndexCount
		{
			get { return m_iIndexCount; }
		}

		/// <summary>
		/// These are public so owners can force work, for example MarkDirty(E_VertexSource) after
		/// changing flip or scale.
		/// </summary>
		public void	MarkDirty( DirtyFlag_e flag )
		{
			m_dirtyFlagArray[(int)flag] = true;
		}

		public void	MarkClean( DirtyFlag_e flag )
		{
			m_dirtyFlagArray[(int)flag] = false;
		}

		public bool		IsDirty( DirtyFlag_e flag )
		{
			return m_dirtyFlagArray[(int)flag];
		}

		/// <summary>
		/// Leaves the vertex arrays as they are. The next UpdatePart call adds a new part and
		/// uploads the existing target data.
		/// </summary>
		public void InvalidatePart()
		{
			m_dirtyFlagArray[(int)DirtyFlag_e.E_BuildPart] = true;
			m_dirtyFlagArray[(int)DirtyFlag_e.E_UpdatePart] = true;

			m_part = null;
			PartId = -1;
		}

		/// <summary>
		/// Does not touch E_VertexSource, so the reference vertices are not recomputed. Only the
		/// part is rebuilt and re-uploaded.
		/// </summary>
		public void InvalidateAll()
		{
			m_dirtyFlagArray[(int)DirtyFlag_e.E_ForceAll] = true;
			InvalidatePart();
		}
	}	// End public class GeometryCache_cl
}	// End namespace Game.Components.Graphics._2D
