/*
 * Scene component that registers its game object with the InstanceBatchingManager singleton on
 * activation and withdraws it on deactivation, creating its raw data first and releasing it last.
 * While registering it saves the mesh component's automatic culling type, so ShowMesh can restore
 * it after HideMesh has turned culling off. A token-based fast-access layer reads and writes the
 * serialized fields by number. Tokens this class does not own are forwarded to the base class one
 * level up.
 */
using glitch.core.extensions;
using glitch.core.utility;
using glitch.scene;
using Ixtarex.Aspects;
using Ixtarex.Behavior;
using Ixtarex.Engine;
using Ixtarex.IO;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Game.Components.Graphics._3D {
    [Component("Graphics/Instance Batching Component", false)]
    [KeepInHeadlessMode(false)]
    public partial class InstanceBatchingComponent : Component, IFastAccess {
		/// <summary>
		/// Per-batch tables with a signed vertex map and an unsigned index map; both arrays start
		/// null.
		/// </summary>
		public class BatchData_cl
		{
			public short[] VertexMap		= null;
			public ushort[] IndexMap		= null;
		};


		/// <summary>
		/// Filled by CreateRawData on activation and released by DestroyRawData on deactivation.
		/// </summary>
		[TemplateIgnore]
		public RawData_cl[] RawDataArray					= null;
		[TemplateIgnore]
        public List<BatchData_cl> BatchDataList					= new List<BatchData_cl>();
		public int RegistrationId						= -1;	// <0 = not registered, >= 0 = registered

		/// <summary>
		/// Captured in Register and restored by ShowMesh; stays OFF when the game object has no
		/// MeshComponent.
		/// </summary>
		[TemplateIgnore]
		public E_CULLING_TYPE CullingType					= E_CULLING_TYPE.OFF;

		private string BatchingDataInfo_internal			= null;
		private string BatchingErrorInfo_internal			= null;


		// Component logic
		public override void OnActivate()
		{
			// Raw data is created before Register, so the array is already filled when the manager
			// receives this component; OnDeactivate undoes the two steps in reverse order.
			this.CreateRawData();
			this.Register();
		}


		public override void OnDeactivate()
		{
			this.Unregister();
			this.DestroyRawData();
		}


		/// <summary>
		/// Disposes the MATERIAL of each non-null entry, then drops the whole array; a second call
		/// returns at once because the array is already null.
		/// </summary>
		private void DestroyRawData()
		{
			if(this.RawDataArray == null)
				return;

			for(int i=0; i<this.RawDataArray.Length; i++)
			{
				if(this.RawDataArray[i] == null)
					continue;

				this.RawDataArray[i].MATERIAL.Dispose();
				this.RawDataArray[i].MATERIAL		= null;
			}

			this.RawDataArray	= null;
		}


		private void Register()
		{
			MeshComponent meshComponent			= this.GameObject.GetComponent<MeshComponent>();
			this.CullingType					= meshComponent != null ? meshComponent.GetAutomaticCulling() : E_CULLING_TYPE.OFF;

			// When no manager instance exists, the component is not registered and nothing is
			// reported.
			InstanceBatchingManager IBM			= InstanceBatchingManager.GetInstance();
			if(IBM != null)
				IBM.Register(this);
		}


		private void Unregister()
		{
			InstanceBatchingManager IBM			= InstanceBatchingManager.GetInstance();
			if(IBM != null)
				InstanceBatchingManager.GetInstance()?.Unregister(this);
		}


		public void ShowMesh()
		{
			MeshComponent meshComponent			= this.GameObject.GetComponent<MeshComponent>();
			if(meshComponent != null)
				meshComponent.SetAutomaticCulling(this.CullingType, true);
		}


		/// <summary>
		/// Switches culling OFF; the earlier value stays in CullingType for ShowMesh.
		/// </summary>
		public void HideMesh()
		{
			MeshComponent meshComponent			= this.GameObject.GetComponent<MeshComponent>();
			if(meshComponent != null)
				meshComponent.SetAutomaticCulling(E_CULLING_TYPE.OFF, true);
		}


		private bool IsRegistered()
		{
			return this.RegistrationId > -1;
		}


		/// <summary>
		/// Exposed as a verb shown in context; asks the manager to transfer this component's valid
		/// data, and does nothing if no manager exists.
		/// </summary>
		[Browsable(true), Verb(ShowInContext = true)]
		public void TransferMesh()
		{
			InstanceBatchingManager IBM			= InstanceBatchingManager.GetInstance();
			if(IBM != null) 
				IBM.TransferValidData(this);
		}


		/// <summary>
		/// Read-only; the text is written only through fast-access token 4, and token 5 fills
		/// BatchingErrorInfo below.
		/// </summary>
		[Browsable(true), TemplateIgnore(true), Category("RenderingInfo")]
		public string BatchingDataInfo {
			get { return BatchingDataInfo_internal; }
		}


		[Browsable(true), TemplateIgnore(true), Category("RenderingInfo")]
		public string BatchingErrorInfo {
			get { return BatchingErrorInfo_internal; }
		}
		/// <summary>
		/// At level 0, tokens 1 to 5 assign fields through casts that throw on a wrongly typed
		/// value. Tokens 6 and 7 are the read-only info properties, so setting them is ignored, and
		/// any other token throws. A nonzero level belongs to an ancestor and is passed down one
		/// level lower.
		/// </summary>
		void IFastAccess.SetFastValue( int token, int level, object value )
		{
			if ( level == 0 )
			{
				switch ( token )
				{
					case 6 :
						{
							break;
						}

					case 7 :
						{
							break;
						}

					
					case 1 :
						this.BatchDataList = (System.Collections.Generic.List<Game.Components.Graphics._3D.InstanceBatchingComponent.BatchData_cl>)value;
						break;
					
					case 2 :
						this.RegistrationId = (System.Int32)value;
						break;
					
					case 3 :
						this.CullingType = (glitch.scene.E_CULLING_TYPE)value;
						break;
					
					case 4 :
						this.BatchingDataInfo_internal = (System.String)value;
						break;
					
					case 5 :
						this.BatchingErrorInfo_internal = (System.String)value;
						break;
					
					default:
						throw new FastAccessException( token );
				}
			}
			else
			{
				SetFastValueAtLevel( token, level-1, value );

			}
		}
		
		object IFastAccess.GetFastValue( int token, int level )
		{
			if ( level == 0 )
			{
				switch ( token )
				{

					case 1 :
						return this.BatchDataList;
					
					case 2 :
						return this.RegistrationId;
					
					case 3 :
						// The culling type comes back boxed as an Int32, not as the enum.
						return (System.Int32)this.CullingType;
					
					case 4 :
						return this.BatchingDataInfo_internal;
					
					case 5 :
						return this.BatchingErrorInfo_internal;
					
					case 6 :
						return this.BatchingDataInfo;
					
					case 7 :
						return this.BatchingErrorInfo;
					
					default:
						throw new FastAccessException( token );
				}
			}
			else
			{
				return GetFastValueAtLevel( token, level-1 );
			}
		}
		
		/// <summary>
		/// Built lazily and shared by all instances; maps a type-and-member key to this class's
		/// token number.
		/// </summary>
		static System.Collections.Generic.Dictionary< Ixtarex.Aspects.FastTokenKey, int > __FastAccessMap;
		/// <summary>
		/// Synchronized on the type so the map is built only once. An own token carries the level
		/// in bits 24 and up: RegistrationId at level 1 gives 2 | 1&lt;&lt;24 = 16777218. Keys not
		/// in the map go to Component with level+1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new System.Int32 fwl( Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ( __FastAccessMap == null )
				__FastAccessMap = new System.Collections.Generic.Dictionary< Ixtarex.Aspects.FastTokenKey, int >(7)
				{	
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "BatchDataList" ), 1 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "RegistrationId" ), 2 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "CullingType" ), 3 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "BatchingDataInfo_internal" ), 4 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "BatchingErrorInfo_internal" ), 5 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "BatchingDataInfo" ), 6 },
					{ new Ixtarex.Aspects.FastTokenKey( "[Game.dll]Game.Components.Graphics._3D.InstanceBatchingComponent", "BatchingErrorInfo" ), 7 },
				};
			int token;
			if ( !__FastAccessMap.TryGetValue( fastTokenKey, out token ) )
			{
				token = Ixtarex.Engine.Component.GetFastTokenAtLevel( fastTokenKey, level+1 );
			}
			else
			{
				token |= level << 24;
			}
			return token;
		}
    }
}
