/*
 * Models a named port on a block and moves values across its links at run time. AddLink and
 * RemoveLink update the link list and raise LinkAdded or LinkRemoved. GetValue reads from the
 * first link only, taking the value from a ValueBlock source or from a context variable named by
 * the link, and coerces it to DataType. SetValue pushes a value to every linked target. A public
 * connection also routes values through the context's public-connection mapping, and toggling
 * IsPublic notifies the owning block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Serialization;

namespace Ixtarex.Sequences
{
    public class Connection
    {
        public Connection(string name, Block block, ConnectionType type, Type dataType = null, bool optional = false)
        {
            this.DataType = dataType;
            this.Name = name;
            this.Block = block;
            this.Type = type;
            this.links = new List<Link>();
            this.IsOptional = optional;
        }

        public string Name { get; set; }

        public ConnectionType Type { get; private set; }

        /// <summary>
        /// An optional connection counts as enabled only while its block has no property of the
        /// same name, or that property still holds its default value. A required connection always
        /// counts as enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (!IsOptional)
                {
                    return true;
                }

                SequenceProperty property = Block.GetProperty(this.Name);
                return (property == null || property.IsDefaultValue());
            }
        }

        /// <summary>
        /// Types other than those listed in IsOutput, IsInput and IsData belong to none of the
        /// three groups.
        /// </summary>
        public bool IsOutput
        {
            get { return this.Type == ConnectionType.EventOutput || this.Type == ConnectionType.FlowOutput || this.Type == ConnectionType.Output; }
        }

        public bool IsInput
        {
            get { return this.Type == ConnectionType.FlowInput || this.Type == ConnectionType.Input; }
        }

        public bool IsData
        {
            get { return this.Type == ConnectionType.Parameter | this.Type == ConnectionType.Result; }
        }

        public event EventHandler Changed;
        protected virtual void OnChanged()
        {
        }

        public void AddLink(Link link)
        {
            links.Add(link);
            if (LinkAdded != null) LinkAdded(this, EventArgs.Empty);
            OnChanged();
        }

        public void RemoveLink(Link link)
        {
            links.Remove(link);
            if (LinkRemoved != null) LinkRemoved(this, EventArgs.Empty);
            OnChanged();
        }

        /// <summary>
        /// Only the first link is read, and further links are ignored. A null value is returned as
        /// null without conversion. With no link, only a public connection can produce a value.
        /// </summary>
        public object GetValue(IScriptContext context)
        {
            Link link = Links.FirstOrDefault();
            if (link != null)
            {
                object value = null;

                Block b = link.Source.Block;
                if (b is ValueBlock)
                {
                    value = (b as ValueBlock).Get(context);
                }
                else
                {
                    value = context.GetVariable(link.VariableName);
                }

                // Conversion uses the invariant culture, so the string "1.5" becomes 1.5f on a
                // float connection whatever the machine's locale. Values that already have the
                // target type, or a DataType other than float, int, string or bool, pass through
                // unchanged. Convert throws on text it cannot parse.
                if (value != null)
                {
                    if (this.DataType == typeof(float))
                    {
                        if (!(value is float))
                            value = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (this.DataType == typeof(int))
                    {
                        if (!(value is int))
                            value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    }
                    else if (this.DataType == typeof(string))
                    {
                        if (!(value is string))
                            value = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    else if (this.DataType == typeof(bool))
                    {
                        if (!(value is bool))
                            value = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    }

                    return value;
                }
            }
            else if (IsPublic)
            {
                // The context resolves this through the enclosing macro's public connection.
                return context.GetPublicConnectionValue(this);
            }

            return null;
        }

        /// <summary>
        /// Writes to every link in order, then also to the public mapping when IsPublic is set, so
        /// a linked public connection updates both.
        /// </summary>
        public void SetValue(object value, IScriptContext context)
        {
            for (int i = 0; i < links.Count; i++)
            {
                Block b = links[i].Target.Block;
                if (b is ValueBlock)
                {
                    (b as ValueBlock).Set(context, value);
                }
                else
                {
                    context.SetVariable(links[i].VariableName, value);
                }
            }

            if (IsPublic)
            {
                context.SetPublicConnectionValue(this, value);
            }
        }

        public bool Connected
        {
            get { return Links.Any(); }
        }

        public bool IsOptional { get; private set; }

        private bool isPublic = false;
        public bool IsPublic
        {
            get { return this.isPublic; }
            set
            {
                // Notifies only on a real change, telling both this connection and its owning
                // block.
                if (value != this.isPublic)
                {
                    this.isPublic = value;
                    this.OnChanged();
                    this.Block.OnChanged();
                }
            }
        }

        public IEnumerable<Link> Links
        {
            get { return links; }
        }

        public List<Link> LinksList
        {
            get { return links; }
        }
        private List<Link> links;

        public event EventHandler LinkAdded;
        public event EventHandler LinkRemoved;

        public Type DataType { get; set; }

        public Block Block { get; private set; }
    }
}
