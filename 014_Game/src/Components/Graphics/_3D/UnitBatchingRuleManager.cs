/*
 * Keeps a named database of filter groups, each pairing an inclusion or exclusion mode with a list
 * of names, as one global component reached through the game world. FilterGroupName, Mode and
 * NameList act as staging fields in the property grid: Set validates them and copies them into
 * Database, and Delete removes the entry named by FilterGroupName. CurrentFilterGroup, offered as
 * a choice from FilterGroupNameMap, loads a stored group back into the staging fields. The
 * read-only help and status strings report the result of each step, and FilterGroupExists and
 * GetFilterGroup answer lookups by name.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Components.Graphics._3D;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace Game.Components.Graphics._3D
{
    // this component is a global component, because this rule applies to the whole game.
    // 这个组件是全局组件，因为这个规则是对整个 game 生效的
    [KeepInHeadlessMode(false)]
    [Component("Graphics/UnitBatchingRuleManager", false)]
    public class UnitBatchingRuleManager : Component
    {
        private const string FilterGroupName_Default = "Default";

        /// <summary>
        /// Looks the component up in the world's global components on every call rather than
        /// caching it.
        /// </summary>
        public static UnitBatchingRuleManager GetInstance()
        {
            return GameApplication.Instance.World.GetGlobalComponent<UnitBatchingRuleManager>();
        }
        
        protected override void OnCreate()
        {
            base.OnCreate();

            // Try to Load Database From Asset
            SetTemplateOverride(TName.PropertyName("Database"), true);

            // If any groups are stored, selecting the first key through the CurrentFilterGroup
            // setter also fills the staging name, mode and list from that group; otherwise only
            // the staging name is set to "Default".
            if (FilterGroupNameMap.Count > 0)
            {
                CurrentFilterGroup = FilterGroupNameMap.Keys.First();
            }
            else
            {
                FilterGroupName = FilterGroupName_Default;
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public class FilterGroup
        {
            public enum Mode_e
            {
                INCLUSION,
                EXCLUSION
            }

            public Mode_e Mode { get; set; } = Mode_e.EXCLUSION;
            public List<string> NameList { get; set; } = new List<string>();
        }
        
		string StatusAlert_Internal = "";
        	[Category("Help")]
        	[Browsable(true)]
        	[TemplateIgnore(true)]
        	public string StatusAlert
        {
        	get
        	{
        		return StatusAlert_Internal;
        	}
        }    
		string helpAlertInternal = "";
        	[Category("Help")]
        	[Browsable(true)]
        	[TemplateIgnore(true)]
        	public string HelpAlert
        {
        	get
        	{
        		return helpAlertInternal;
        	}
        }    
		string helpDescriptionInternal = "";
        	[Category("Help")]
        	[Browsable(true)]
        	[TemplateIgnore(true)]
        	public string HelpDescription
        {
        	get
        	{
        		return helpDescriptionInternal;
        	}
        }    
		string FilterGroupName_Internal = "";
        	[Browsable(true)]
        	[TemplateIgnore(true)]
        		public string FilterGroupName
        		{
        			get
        			{
        				return FilterGroupName_Internal;
        			}
        			set
        			{
        				// A null or empty name falls back to the first stored key, or to "Default"
        				// when Database is empty, so the staging name is never left blank by this
        				// setter.
        				if(value == null || value == "")
        				{
        					if(Database.Count > 0)
        					{
        						FilterGroupName_Internal = Database.Keys.First();
        					}
        					else
        					{
        						FilterGroupName_Internal = FilterGroupName_Default;
        					}
        				}
        				else if(FilterGroupName_Internal != value)
        				{
        					FilterGroupName_Internal = value;
        				}
        
        				// The help text depends only on whether the resulting name is already a
        				// key, telling the user whether Set will update or create.
        				if(Database.ContainsKey(FilterGroupName_Internal))
                        {
                            helpAlertInternal = "Batch Process Name Exists In Database";
                            helpDescriptionInternal = "Click 'Set' to Update Preset";
                        }
                        else
                        {
                            helpAlertInternal = "Preset Name Doesn't Exist In Database";
                            helpDescriptionInternal = "Click 'Set' to Create Preset";
                        }        		
                        // Clearing the status on every name change stops an earlier Set or Delete
                        // message from staying on screen.
                        StatusAlert_Internal = "";
        			}
        		}
		    [Browsable(false)]
	public Dictionary<string, FilterGroup> Database { get; set; } = new Dictionary<string, FilterGroup>();
        [Category("BatchProcess Add / Set / Delete")]
        [Browsable(true)]
        [Verb(ShowInContext = true)]
        public void Set()
        {	
            
            // Check if there is any empty string in list
            var nullItemsCount = NameList.Count(x => x == null || x.Length == 0);
            if (nullItemsCount > 0)
            {
                StatusAlert_Internal = "Cannot Set: There an empty string or null string in Filter Group!";
                return;
            }
            // Check if there is any duplicate in list
                List<string> distinctList = NameList.Distinct().ToList();
            if (distinctList.Count != NameList.Count)
            {
                StatusAlert_Internal = "Cannot Set: Duplicate Name in Filter Group!";
                return;
            }
            StatusAlert_Internal = "";

            // Modify Database
            bool bExists = Database.ContainsKey(FilterGroupName);
            // An existing record is changed in place, so an object already returned by
            // GetFilterGroup sees the new mode and names.
            var record = bExists ? Database[FilterGroupName] : new FilterGroup();
            record.Mode = Mode;
            // Stores a copy so later edits to the staging NameList do not alter the saved group.
            record.NameList = NameList.ToList();
            if (!bExists)
            {
                Database[FilterGroupName] = record;
                StatusAlert_Internal = "Batch Process " + FilterGroupName + " is successfully created!";
            }
            else
            {
                StatusAlert_Internal = "Batch Process " + FilterGroupName + " is successfully updated!";
            }
            // Writes the backing field directly, bypassing the CurrentFilterGroup setter, so the
            // just-saved staging values are not reloaded or reset.
            CurrentFilterGroup_Internal = FilterGroupName;
        }
        string CurrentFilterGroup_Internal = "";
        [Category("BatchProcess Add / Set / Delete")]
        [Browsable(true)]
        [Verb(ShowInContext = true)]
        public void Delete()
        {
            bool bExists = Database.ContainsKey(FilterGroupName);
            if (bExists)
            {
                // The name is captured first because the CurrentFilterGroup setter below
                // overwrites FilterGroupName.
                string deletedName = FilterGroupName;
                Database.Remove(FilterGroupName);
                if (Database.Count > 0)
                {
                    CurrentFilterGroup = Database.Keys.First();
                }
                else
                {
                    // Assigning "" resets the staging fields to "Default", EXCLUSION and an empty
                    // list, but only when the current selection is not already "", since the
                    // setter ignores unchanged values.
                    CurrentFilterGroup = "";
                }
                StatusAlert_Internal = "Batch Process " + deletedName + " is successfully deleted!";
            }
            else
            {
                StatusAlert_Internal = "Cannot Delete: " + FilterGroupName + " doesn't exist in Batch System!";
            }
        }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public Dictionary<string, string> FilterGroupNameMap
        {
            get
            {
                // Builds a new key-to-key map on every read, giving the Choice attribute one
                // display value per stored group name.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                if (Database != null)
                {
                    foreach (var kv in Database)
                    {
                        dict.Add(kv.Key, kv.Key);
                    }
                }
                return dict;
            }
        }

        [TemplateIgnore(true)]
        [Browsable(true)]
        public FilterGroup.Mode_e Mode { get; set; } = FilterGroup.Mode_e.EXCLUSION;
        [TemplateIgnore(true)]
        [Browsable(true)]
        public List<string> NameList { get; set; } = new List<string>();

        [Choice("FilterGroupNameMap")]
        public string CurrentFilterGroup
        {
            get
            {
                return CurrentFilterGroup_Internal;
            }
            set
            {
                // Reassigning the current value does nothing; a null value only clears the
                // selection and leaves the staging fields as they were.
                if (CurrentFilterGroup_Internal != value)
                {
                    CurrentFilterGroup_Internal = "";
                    if (value != null)
                    {
                        // A name found in Database becomes the selection and its mode and a copy
                        // of its names are loaded; any other name clears the selection and resets
                        // the staging fields to defaults.
                        bool bExistsInDatabase = Database.ContainsKey(value);
                        if (bExistsInDatabase)
                        {
                            CurrentFilterGroup_Internal = value;
                            FilterGroupName = value;
                            var record = bExistsInDatabase ? Database[FilterGroupName] : new FilterGroup();
                            Mode = record.Mode;
                            NameList = record.NameList.ToList();
                        }
                        else
                        {
                            CurrentFilterGroup_Internal = "";
                            FilterGroupName = FilterGroupName_Default;
                            Mode = FilterGroup.Mode_e.EXCLUSION;
                            NameList = new List<string>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.ContainsKey throws ArgumentNullException for a null name, so callers must
        /// pass a non-null string.
        /// </summary>
        public bool FilterGroupExists(string s)
        {
            return Database.ContainsKey(s);
        }
        /// <summary>
        /// Returns the stored object itself, not a copy, or null when the name is absent.
        /// </summary>
        public FilterGroup GetFilterGroup(string s)
        {
            if (FilterGroupExists(s))
            {
                return Database[s];
            }
            else
                return null;
        }


    }
}
