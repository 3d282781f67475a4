/*
 * Prepares a game object's mesh for vehicle LOD batching. On creation it captures the sibling
 * MeshComponent and registers it in the VehicleLodBatchingManager singleton's mesh-to-descriptor
 * mapping; outside the editor it then removes that MeshComponent from its object. Registration for
 * batching follows activation and the batch category, and is skipped for NoBatch, a null mesh, a
 * missing manager or a repeat registration. Changing the category swaps in a CategorySetting_cl
 * subclass that supplies per-category alpha, colour and reflection values. A token-based
 * fast-access table reads and writes the fields by integer index and passes higher levels to the
 * base component.
 */
namespace Game.Components.Graphics._3D
{
	using System;
	using System.Collections.Generic;
	using Ixtarex;
	using System.Diagnostics;
	using Ixtarex.Engine;
	using Ixtarex.Templates;
	using Type = System.Type;
	using ComponentAttribute = global::Ixtarex.Engine.ComponentAttribute;
	using Game.Utils;
	using Ixtarex.Aspects;
	using Ixtarex.Util;
	using System.ComponentModel;

	[KeepInHeadlessModeAttribute(false)]
	[ComponentAttribute("Graphics/Vehicle Lod Batching Component", false)]
	public class VehicleLodBatchingComponent : Ixtarex.Engine.Component, 
									   SafeAccessMapping<VehicleLodBatchingComponent, VehicleLodBatchingManager.VehicleLodBatchingComponentData>.IKey,
									   IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.IRegister,
									   IFastAccess
	{
		/// <summary>
		/// Only the fast-access setter assigns this here. TransferMesh passes its V to the manager
		/// and does nothing while it is null.
		/// </summary>
		public SafeAccessMapping<VehicleLodBatchingComponent, VehicleLodBatchingManager.VehicleLodBatchingComponentData>.AccessRegistry REG { get; set; }

		#region IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.IRegister
		/// <summary>
		/// Filled and cleared by reference through the manager's Register and Unregister calls in
		/// OnCreate and OnDestroy. It is also exposed as the explicit IRegister REG, so fast-access
		/// tokens 1 and 6 both reach this one field.
		/// </summary>
		private IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.ObjKeyValue MC_TO_MD_REG;
		IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.ObjKeyValue IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.IRegister.REG => MC_TO_MD_REG;
		#endregion IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, MeshDescriptor>.IRegister

		[TemplateIgnore(true)]
		public MeshComponent MC = null;

		#region Unity Methods

		protected override void OnCreate()
		{
			base.OnCreate();
			// If this yields null, Register and Unregister skip every manager call for the life of
			// the component.
			MC = GameObject.GetComponent<MeshComponent>();

			// Register Mesh to MeshDescriptor
			(VehicleLodBatchingManager.GetInstance() as IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)?.Register(MC, ref MC_TO_MD_REG);

			// The MeshComponent is detached only after the mapping above has been made. MC keeps
			// the reference for later batching registration and for the unregister in OnDestroy.
			if (!MainLoop.IsEditor)
			{
				MC.GameObject.RemoveComponent(MC);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Batching registration is dropped before the mesh mapping is released and MC is
			// cleared, because Unregister needs a non-null MC to reach the manager.
			Unregister();

			// Unregister from MeshDescriptor
			(VehicleLodBatchingManager.GetInstance() as IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)?.Unregister(MC, ref MC_TO_MD_REG);
			MC = null;
		}

		public override void OnActivate()
		{
			Register();
		}

		public override void OnDeactivate()
		{
			Unregister();
		}

		/// <summary>
		/// Brings registration back in line with Active once start-up ends. Register needs Started
		/// outside the editor, so an activation before start registers nothing, and this call makes
		/// up for it.
		/// </summary>
		public override void OnPostStart()
		{
			if (Active)
			{
				Register();
			}
			else
			{
				Unregister();
			}
		}

		/// <summary>
		/// Adds this component to the manager only when all of these hold: the category batches, MC
		/// exists, a manager exists, this component is not yet registered, and Started is set or
		/// the game runs in the editor. Otherwise it returns without effect.
		/// </summary>
		private void Register()
		{
			if (batchCategoryInternal != VehicleLodBatchingManager.BatchCategory_e.NoBatch)
			{
				if (MC != null)
				{
					VehicleLodBatchingManager manager = VehicleLodBatchingManager.GetInstance();

					if (manager != null && !IsRegistered() && (Started || MainLoop.IsEditor))
					{
						manager.Register(this);
					}
				}
				else
				{
				}
			}
		}

		/// <summary>
		/// Mirrors Register but does not depend on Started, so a registered component can be
		/// removed at any stage while its category and MC allow it.
		/// </summary>
		private void Unregister()
		{
			if (batchCategoryInternal != VehicleLodBatchingManager.BatchCategory_e.NoBatch)
			{
				if (MC != null)
				{
					VehicleLodBatchingManager manager = VehicleLodBatchingManager.GetInstance();

					if (manager != null && IsRegistered())
					{
						manager.Unregister(this);
					}
				}
				else
				{
				}
			}
		}

		/// <summary>
		/// A missing manager counts as not registered.
		/// </summary>
		private bool IsRegistered()
		{
			VehicleLodBatchingManager manager = VehicleLodBatchingManager.GetInstance();
			if (manager != null)
			{
				return manager.IsRegistered(this);
			}
			return false;
		}
		#endregion Unity Methods


		#region Interface
		/// <summary>
		/// Starts as NoBatch, so a new component does not register until a batching category is
		/// set.
		/// </summary>
		private VehicleLodBatchingManager.BatchCategory_e batchCategoryInternal = VehicleLodBatchingManager.BatchCategory_e.NoBatch;
		public VehicleLodBatchingManager.BatchCategory_e BatchCategory
		{
			get { return batchCategoryInternal; }
			set
			{
				// Assigning the same value changes nothing, so the current CategorySetting and any
				// edited values on it survive.
				if (batchCategoryInternal != value)
				{
					// The old category must be unregistered before the field changes, because
					// Unregister does nothing once the field reads NoBatch. For example, switching
					// an active component from Body to NoBatch removes it here, and Register below
					// then skips it.
					if (Active)
					{
						if (IsRegistered())
						{
							Unregister();
						}
					}

					batchCategoryInternal = value;

					// Each batching category gets a new settings object owned by this component,
					// which discards earlier per-category values. Any other value, NoBatch
					// included, leaves CategorySetting null.
					switch (batchCategoryInternal)
					{
						case VehicleLodBatchingManager.BatchCategory_e.Body:
							CategorySetting = new CategorySettingBody_cl() { Owner = this };
							break;
						case VehicleLodBatchingManager.BatchCategory_e.Wheel:
							CategorySetting = new CategorySettingWheel_cl() { Owner = this };
							break;
						case VehicleLodBatchingManager.BatchCategory_e.Shadow:
							CategorySetting = new CategorySettingShadow_cl() { Owner = this };
							break;
						default:
							CategorySetting = null;
							break;
					}

					// Registers again under the new category; for NoBatch, Register returns
					// without acting.
					if (Active)
					{
						Register();
					}
				}
			}
		}
		#endregion Interface


		#region Features
		/// <summary>
		/// Normally chosen by BatchCategory. Setting it directly, or through fast-access token 8,
		/// does not change registration.
		/// </summary>
		[TemplateIgnore(true)]
		public CategorySetting_cl CategorySetting { get; set; } = null;

		#region Verbs

		/// <summary>
		/// Exposed as a verb that hands this component's registry value to the manager. It does
		/// nothing without a manager or REG.
		/// </summary>
		[Ixtarex.Util.Verb(ShowInContext = true)]
		[Browsable(true)]
		public void TransferMesh()
		{
			var manager = VehicleLodBatchingManager.GetInstance();
			if ((manager != null) && (REG != null))
			{
				manager.Request_TransferValidData(REG.V);
			}
		}

		#endregion Verbs

		#endregion Features


		#region Data
		public class BatchData_cl
		{
			public short[] VertexMap;
			public ushort[] IndexMap;
		}

		/// <summary>
		/// This class does not fill the list; fast-access token 4 reads and replaces it.
		/// </summary>
		[TemplateIgnore(true)]
		public List<BatchData_cl> BatchDataList = new List<BatchData_cl>();
		#endregion Data


		#region Debug

		/// <summary>
		/// Shown under RenderingInfo in property views. This class only exposes the list and does
		/// not write it.
		/// </summary>
		[Category("RenderingInfo")]
		[Browsable(true)]
		[TemplateIgnore(true)]
		public List<string> BatchingDataInfo { get; set; } = new List<string>();

		#endregion Debug




		#region FastAccess
		/// <summary>
		/// Built on first lookup and maps this class's member names to tokens 1 to 9.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// As a static synchronized method it locks on the type, so concurrent first calls cannot
		/// build the map twice.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			int token;
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int>(9) { { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "MC_TO_MD_REG"), 1 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "MC"), 2 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "batchCategoryInternal"), 3 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "BatchDataList"), 4 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "REG"), 5 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "Game.Utils.IndirectAccessMapping<Ixtarex.Engine.MeshComponent,System.String,Game.Components.Graphics._3D.MeshDescriptor>.IRegister.REG"), 6 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "BatchCategory"), 7 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "CategorySetting"), 8 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.VehicleLodBatchingComponent", "BatchingDataInfo"), 9 } };
			// A name not declared here is resolved by the base component one level up. A local hit
			// carries its level in the top bits: token 3 found at level 2 becomes 3 | (2 << 24) =
			// 0x02000003.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = global::Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= level << 24;
			return token;
		}
		/// <summary>
		/// A nonzero level goes to the base with level minus one, so the level counts how many
		/// class steps up the member lives. At level 0, any token outside 1 to 9 throws
		/// FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
			switch (token)
			{
				// Token 6 is the explicit interface member, which stores into the same field as
				// token 1.
				case 6:
					//block Game.Utils.IndirectAccessMapping<Ixtarex.Engine.MeshComponent, string, Game.Components.Graphics._3D.MeshDescriptor>\.IRegister\.REG
					{
						IndirectAccessMapping<global::Ixtarex.Engine.MeshComponent, string, Game.Components.Graphics._3D.MeshDescriptor>.ObjKeyValue tvar0;
						tvar0 = (IndirectAccessMapping<global::Ixtarex.Engine.MeshComponent, string, Game.Components.Graphics._3D.MeshDescriptor>.ObjKeyValue)value;
						MC_TO_MD_REG = tvar0;
					}
					break;
				case 1:
					//block MC_TO_MD_REG
					{
						IndirectAccessMapping<global::Ixtarex.Engine.MeshComponent, string, Game.Components.Graphics._3D.MeshDescriptor>.ObjKeyValue tvar0;
						tvar0 = (IndirectAccessMapping<global::Ixtarex.Engine.MeshComponent, string, Game.Components.Graphics._3D.MeshDescriptor>.ObjKeyValue)value;
						MC_TO_MD_REG = tvar0;
					}
					break;
				case 2:
					//block MC
					{
						Ixtarex.Engine.MeshComponent tvar0;
						tvar0 = (MeshComponent)value;
						MC = tvar0;
					}
					break;
				case 3:
					//block batchCategoryInternal
					{
						// Token 3 writes the field directly. It skips the unregister, settings
						// swap and re-register that token 7 performs through the BatchCategory
						// property.
						Game.Components.Graphics._3D.VehicleLodBatchingManager.BatchCategory_e tvar1;
						tvar1 = (VehicleLodBatchingManager.BatchCategory_e)value;
						batchCategoryInternal = tvar1;
					}
					break;
				case 4:
					//block BatchDataList
					{
						System.Collections.Generic.List<Game.Components.Graphics._3D.VehicleLodBatchingComponent.BatchData_cl> tvar1;
						tvar1 = (System.Collections.Generic.List<Game.Components.Graphics._3D.VehicleLodBatchingComponent.BatchData_cl>)value;
						BatchDataList = tvar1;
					}
					break;
				case 5:
					//block REG
					{
						SafeAccessMapping<Game.Components.Graphics._3D.VehicleLodBatchingComponent, Game.Components.Graphics._3D.VehicleLodBatchingManager.VehicleLodBatchingComponentData>.AccessRegistry tvar0;
						tvar0 = (SafeAccessMapping<Game.Components.Graphics._3D.VehicleLodBatchingComponent, Game.Components.Graphics._3D.VehicleLodBatchingManager.VehicleLodBatchingComponentData>.AccessRegistry)value;
						REG = tvar0;
					}
					break;
				case 7:
					//block BatchCategory
					{
						Game.Components.Graphics._3D.VehicleLodBatchingManager.BatchCategory_e tvar0;
						tvar0 = (VehicleLodBatchingManager.BatchCategory_e)value;
						BatchCategory = tvar0;
					}
					break;
				case 8:
					//block CategorySetting
					{
						CategorySetting_cl tvar0;
						tvar0 = (CategorySetting_cl)value;
						CategorySetting = tvar0;
					}
					break;
				case 9:
					//block BatchingDataInfo
					{
						System.Collections.Generic.List<string> tvar0;
						tvar0 = (System.Collections.Generic.List<string>)value;
						BatchingDataInfo = tvar0;
					}
					break;
				default:
					throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// Uses the same token layout as the setter, with the category enum returned boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object value;
			if (level != 0)
				value = base.GetFastValueAtLevel(token, level - 1);
			else
			switch (token)
			{
				case 1:
					value = MC_TO_MD_REG;
					break;
				case 2:
					value = MC;
					break;
				case 3:
					value = batchCategoryInternal;
					break;
				case 4:
					value = BatchDataList;
					break;
				case 5:
					value = REG;
					break;
				case 6:
					value = MC_TO_MD_REG;
					break;
				case 7:
					value = BatchCategory;
					break;
				case 8:
					value = CategorySetting;
					break;
				case 9:
					value = BatchingDataInfo;
					break;
				default:
					throw new FastAccessException(token);
			}
			return value;
		}
		#endregion FastAccess


		#region VehicleLodBatchingComponent.CategorySetting_cl

		/// <summary>
		/// Holds the defaults for every category: no hiding through alpha, reflection following
		/// EnableReflection, an alpha multiplier of 1, a Color.Clear mask and a white missing
		/// colour. Subclasses override single values.
		/// </summary>
		public class CategorySetting_cl
		{
			public VehicleLodBatchingComponent Owner { get; set; }

			[Browsable(true)]
			public bool EnableReflection { get; set; } = true;

			public virtual bool HideWithAlphaEnabled()
			{
				return false;
			}

			public virtual 	bool SupportsReflection()
			{
				return EnableReflection;
			}

			public virtual float MultiplyAlphaValue()
			{
				return 1.0f;
			}

			public virtual Color ColorMaskValue()
			{
				return Color.Clear;
			}

			public virtual Color32 DefaultMissingColor()
			{
				return Color32.White;
			}
		}

		/// <summary>
		/// Body returns BodyColor, white by default, as its colour mask.
		/// </summary>
		public class CategorySettingBody_cl : VehicleLodBatchingComponent.CategorySetting_cl
		{
			public Color BodyColor { get; set; } = Color.White;

			public override Color ColorMaskValue()
			{
				return BodyColor;
			}
		}

		public class CategorySettingWheel_cl : VehicleLodBatchingComponent.CategorySetting_cl
		{
			[Browsable(true)]
			public bool Spin { get; set; } = true;

			/// <summary>
			/// A wheel set not to spin reports that it should be hidden using alpha.
			/// </summary>
			public override bool HideWithAlphaEnabled()
			{
				return !Spin;
			}
		}

		public class CategorySettingShadow_cl : VehicleLodBatchingComponent.CategorySetting_cl
		{
			/// <summary>
			/// One transparent black value is shared by all instances and returned for missing
			/// colours in place of the base white.
			/// </summary>
			static Color32 ClearColor = new Color32(0, 0, 0, 0);
			public override Color32 DefaultMissingColor()
			{
				return ClearColor;
			}
		}
		public class CategorySettingGlow_cl : VehicleLodBatchingComponent.CategorySetting_cl
		{
			[Browsable(true)]
			public float Intensity { get; set; } = 1.0f;

			/// <summary>
			/// Glow scales alpha by Intensity, which is 1 by default.
			/// </summary>
			public override float MultiplyAlphaValue()
			{
				return Intensity;
			}
		}
		#endregion VehicleLodBatchingComponent.CategorySetting_cl
	}
}
