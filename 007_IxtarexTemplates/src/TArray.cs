using System.Linq;

namespace Ixtarex.Templates
{
	public class TArray : TNode
	{
		public TArray()
		{

		}

		public TArray(TName name) : base(name)
		{
			
		}

		public TArray(TName name, params TNode[] nodes) : base(name, nodes)
		{
			
		}

		public override void Add(TNode node)
		{
			// Non-attribute children are renamed to their position; for example, the third element
			// added becomes index "2".
			if(node.Name.Type != TNameType.Attribute)
			{
				// If a child node is not an Attribute (an Attribute must have a special name) give it an index name
				node.Name = TName.IndexName(Count.ToString());
			}
			base.Add(node);
		}

		public override void MergeWith (TNode node)
		{
			// Before merging, remove any child nodes that are not Attributes
			foreach(var n in Nodes().Where(n => n.Name.Type != TNameType.Attribute).ToList())
			{
				n.RemoveSelf();
			}
			base.MergeWith(node);
		}

		public new int Count
		{
			get
			{
				return base.Count;
			}
		}
	}
}
