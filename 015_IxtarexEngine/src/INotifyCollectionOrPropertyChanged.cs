using System.Collections.Specialized;
using System.ComponentModel;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A collection that reports both its own changes (CollectionChanged) and the property changes
	/// of its items (PropertyChanged with the item as sender), as the synchronization of
	/// collections needs.
	/// </summary>
	public interface INotifyCollectionOrPropertyChanged : INotifyCollectionChanged, INotifyPropertyChanged
	{
	}
}
