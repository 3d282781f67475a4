/*
 * Specializes the template node for objects. It adds lookups by property and child name type,
 * converts to and from CLR objects through TemplateActivator, and loads and saves through the
 * default TemplateManager. Text output is either the node's path or JSON written by
 * JsonTemplateWriter. Load errors are stored as an annotation and can be read from this node alone
 * or along its base chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IO = System.IO;

namespace Ixtarex.Templates
{
    public class TObject : TNode
    {
        public TObject()
        {
        }

        public TObject(TName name)
            : base(name)
        {
        }

        public TObject(params TNode[] nodes)
            : base(nodes)
        {
        }

        public TObject(TName name, params TNode[] nodes)
            : base(name, nodes)
        {
        }

        public IEnumerable<TNode> Properties()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Property);
        }

        /// <summary>
        /// Includes properties inherited through the base chain, with nearer definitions winning.
        /// </summary>
        public IEnumerable<TNode> ExtendedProperties()
        {
            return ExtendedNodes(TNameType.Property);
        }

        public TNode Property(string name)
        {
            return Node(TName.PropertyName(name));
        }

        public TNode ExtendedProperty(string name)
        {
            return ExtendedNode(TName.PropertyName(name));
        }

        public IEnumerable<TNode> Children()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Child);
        }

        public IEnumerable<TNode> ExtendedChildren()
        {
            // Includes child nodes inherited through the base chain, with nearer definitions
            // winning.
            return ExtendedNodes(TNameType.Child);
        }

        public TNode Child(string name)
        {
            return Node(TName.ChildName(name));
        }

        public TNode ExtendedChild(string name)
        {
            return ExtendedNode(TName.ChildName(name));
        }

        /// <summary>
        /// The result is cast to T, so an instance of an incompatible type throws
        /// InvalidCastException.
        /// </summary>
        public T ToObject<T>(TemplateContext context = null)
        {
            return (T)TemplateActivator.CreateInstance(this, typeof(T), context);
        }

        public object ToObject(Type type = null, TemplateContext context = null)
        {
            return TemplateActivator.CreateInstance(this, type, context);
        }

        public override string ToString()
        {
            return ToString("G");
        }

        /// <summary>
        /// "J" writes JSON with new lines and the writer's default indentation, and "j" writes it
        /// on one line with zero indentation. Any other format returns Path. The JSON is written to
        /// memory and decoded as UTF-8.
        /// </summary>
        public string ToString(string format)
        {
            if (format == "J" || format == "j")
            {
                using (var stream = new IO.MemoryStream())
                {
                    var writer = new JsonTemplateWriter(stream, "$string");
                    writer.NewLines = char.IsUpper(format.First());
                    writer.Indentation = char.IsUpper(format.First()) ? writer.Indentation : 0;
                    writer.WriteDefaultTemplate(this, null);
                    var bytes = stream.ToArray();
                    return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }
            }
            else
            {
                return Path;
            }
        }

        public static TObject FromObject(object instance)
        {
            // The cast assumes the activator produced a TObject for the given instance.
            return (TObject)TemplateActivator.CreateTemplate(instance, null);
        }

        /// <summary>
        /// Saves to the file name recorded in the SourceName annotation.
        /// </summary>
        public void Save()
        {
            Save(SourceName);
        }

        public void Save(string fileName)
        {
            TemplateManager.Default.SaveTemplate(this, fileName);
        }

        public void Save(IO.Stream stream, string fileName)
        {
            TemplateManager.Default.SaveTemplate(this, stream, fileName);
        }

        public static TObject FromFile(string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.GetTemplate(fileName, excludeLayers);
        }

        public static Task<TObject> FromFileAsync(string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.GetTemplateAsync(fileName, excludeLayers);
        }

        public static TObject FromStream(IO.Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return TemplateManager.Default.LoadTemplate(stream, fileName, excludeLayers);
        }

        public static async Task<TObject> FromStreamAsync(IO.Stream stream, string fileName, List<string> excludeLayers = null)
        {
            return await TemplateManager.Default.LoadTemplateAsync(stream, fileName, excludeLayers);
        }

        public enum Error
        {
            None,
            FileNotFound,
            Faulted
        }

        /// <summary>
        /// The annotation key that holds this node's Error value.
        /// </summary>
        private static string ErrorKey { get; } = "TObject_ErrorKey";

        internal void SetError(Error error)
        {
            SetAnnotation(ErrorKey, error);
        }

        public Error GetError()
        {
            // A missing annotation means None; only this node is checked.
            return (Error)(GetAnnotation(ErrorKey) ?? Error.None);
        }

        /// <summary>
        /// Returns the first error stored on this node or along its bases, or None if there is
        /// none.
        /// </summary>
        public Error GetExtendedError()
        {
            for (TNode curr = this; curr != null; curr = curr.Base)
            {
                var value = curr.GetAnnotation(ErrorKey);
                if (value != null)
                {
                    return (Error)value;
                }
            }

            return Error.None;
        }
    }
}
