/*
 * Row with a string ID whose integer Id is that string's hash code, computed on first read and
 * cached, so later changes to ID leave Id unchanged.
 */
using Ixtarex.Engine.TableLoader;
using Game.Utils;

namespace Game.Data.Generic
{
	public class IdData : BaseData, GenericElement<int>
	{
		public string ID { get; set; } = string.Empty;

		private int? _id;

		private int _GetID()
		{
			if (_id == null)
			{
				_id = ID.GetHashCode();
			}

			return _id.Value;
		}

		public int Id => _GetID();

		public override string ToString() => $"{base.ToString()} '{ID}' ({Id})";
	}
}
