/*
 * Attributes that describe code to the sequence system. Class attributes register block types and
 * categories. Property attributes describe editor properties, parameters and results. Method
 * attributes name entries, and an assembly attribute gives the default category for its blocks.
 * Block reads BlockPropertyAttribute when it builds its properties. BlockFactory reads
 * SequenceBlockAttribute and DefaultSequenceDomainAttribute.
 */
using System;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Property)]
	public class ScriptableAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Visible { get; set; }

		public ScriptableAttribute()
		{
			Name = null;
			Visible = true;
		}

		public ScriptableAttribute(bool visible)
		{
			Name = null;
			Visible = visible;
		}

		public ScriptableAttribute(string name, bool visible = true)
		{
			Name = name;
			Visible = visible;
		}
	}

	/// <summary>
	/// BlockFactory registers each type that carries this attribute in a qualifying assembly. It
	/// takes the block name from the type name, not from Name, and uses Category to replace the
	/// assembly's default domain when Category is not null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SequenceBlockAttribute : System.Attribute
	{
		public string Name { get; private set; }
		public string Category { get; private set; }
		public bool Visible { get; private set; }

		/// <summary>
		/// Visible is not assigned here, so it stays false, unlike in the other two constructors.
		/// </summary>
		public SequenceBlockAttribute()
		{
			Name = null;
			Category = null;
		}

		public SequenceBlockAttribute(string name, string category = null)
		{
			Name = name;
			Category = category;
			Visible = true;
		}

		/// <summary>
		/// A two-string call such as ("Angle", "Value") binds to the previous constructor because
		/// it needs no default filled in. This one is reached only when visible is passed
		/// explicitly.
		/// </summary>
		public SequenceBlockAttribute(string name, string category, bool visible = true)
		{
			Name = name;
			Category = category;
			Visible = visible;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class BlockPropertyAttribute : Attribute
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public bool AllowConnection { get; private set; }
		public bool DefaultConnectionVisibility { get; private set; }
		public int Order { get; set; }
		public bool Serializable { get; set; }
		public bool Exposable { get; set; }
		public bool HideInPropertyGrid { get; set; }

		/// <summary>
		/// A null Name makes Block fall back to the member's own name. Order stays 0 here, while
		/// the named constructor defaults it to -1, and DefaultConnectionVisibility is false here
		/// but defaults to true there.
		/// </summary>
		public BlockPropertyAttribute()
		{
			Name = null;
			AllowConnection = false;
			DefaultConnectionVisibility = false;
			Serializable = true;
			Exposable = false;
			HideInPropertyGrid = false;
		}

		/// <summary>
		/// An empty string for name makes Block skip the member entirely, because it ignores empty
		/// resolved names.
		/// </summary>
		public BlockPropertyAttribute(string name, bool allowConnection = false, bool defaultConnectionVisibility = true, string description = "", int order = -1, bool serializable = true, bool exposable = false, bool hideInPropertyGrid = false)
		{
			Name = name;
			Description = description;
			AllowConnection = allowConnection;
			DefaultConnectionVisibility = defaultConnectionVisibility;
			Order = order;
			Serializable = serializable;
			Exposable = exposable;
			HideInPropertyGrid = hideInPropertyGrid;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class BlockParameterAttribute : System.Attribute
	{
		public string Name { get; set; }
		public bool AllowConnection { get; set; }
		public bool AllowImmediate { get; set; }
		public bool DefaultConnectionVisibility { get; set; }

		/// <summary>
		/// All three flags start true, so a bare [BlockParameter] allows both a connection and an
		/// immediate value.
		/// </summary>
		public BlockParameterAttribute()
		{
			Name = null;
			AllowConnection = true;
			AllowImmediate = true;
			DefaultConnectionVisibility = true;
		}

		public BlockParameterAttribute(string name) : this()
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class BlockResultAttribute : System.Attribute
	{
		public string Name { get; private set; }
		
		public BlockResultAttribute()
		{
			Name = null;
		}

		public BlockResultAttribute(string name)
		{
			Name = name;
		}
	}
	
	/// <summary>
	/// AllowMultiple lets one method carry several entry names.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class BlockEntryAttribute : System.Attribute
	{
		public string Name { get; private set; }

		public BlockEntryAttribute()
		{
			Name = null;
		}

		public BlockEntryAttribute(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// Each instance lists any number of output names, and several instances may be stacked on one
	/// class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BlockOutputsAttribute : System.Attribute
	{
		public string[] OutputNames { get; private set; }

		public BlockOutputsAttribute(params string[] outputNames)
		{
			OutputNames = outputNames;
		}
	}

	/// <summary>
	/// No AttributeUsage is given, so the language defaults apply: any target, and at most one per
	/// member.
	/// </summary>
	public class EditableAttribute : System.Attribute
	{
		public bool ReadOnly { get; private set; }

		public EditableAttribute(bool readOnly = false)
		{
			ReadOnly = readOnly;
		}
	}
	
	/// <summary>
	/// BlockFactory uses this Name as the category for blocks whose SequenceBlock attribute gives
	/// no Category.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public class DefaultSequenceDomainAttribute : System.Attribute
	{
		public string Name { get; private set; }

		public DefaultSequenceDomainAttribute(string name)
		{
			Name = name;
		}
	}
}
