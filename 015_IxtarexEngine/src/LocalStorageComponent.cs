/*
 * Keeps a JSON object of key/value data that is read from a save file named by FileName when the
 * component is constructed and written back when it stops; keys and values go through Set, Get,
 * HasMember and Remove. World extensions fetch the world's global instance.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{

	[Component ("Online Platform/Business/Local Storage")]
	[KeepInHeadlessMode (false)]
	public class LocalStorageComponent : Component, IDataProvider
	{
		protected JObject mData = null;

		public LocalStorageComponent()
		{
			this.Load ();
		}

		public override void OnStop ()
		{
			base.OnStop ();
			this.Save ();
		}

		public virtual string FileName
		{
			get { return "MyLocalStorage"; }
		}

		public virtual void Set (string key, JToken value)
		{
			if (this.mData == null)
			{
				this.mData = new JObject ();
			}
			this.mData[key] = value;
		}

		/// <summary>
		/// A missing key or absent data returns defaultValue; a present value is converted with
		/// ToObject, which can throw when the stored JSON does not fit T.
		/// </summary>
		public virtual T Get<T> (string key, T defaultValue = default (T))
		{
			var aux = this.mData?.Property (key);
			if (aux == null)
			{
				return defaultValue;
			}
			return aux.Value.ToObject<T> ();
		}

		public virtual bool HasMember (string key)
		{
			if (this.mData == null)
			{
				return false;
			}
			return this.mData.Properties ().Any (p => p.Name == key);
		}

		public virtual bool Remove (string key)
		{
			if (this.mData == null)
			{
				return false;
			}
			return this.mData.Remove (key);
		}

		/// <summary>
		/// Returns false for a missing file, leaving an empty object, and for unparsable text,
		/// which replaces the data with an empty object; empty text leaves the current data as it
		/// is, null at construction, so the result is then false and Set creates the object later.
		/// </summary>
		public virtual bool Load()
		{
			if (!SaveStream.Exists (this.FileName))
			{
				this.mData = new JObject ();
				return false;
			}
			string json = SaveStream.ReadAllText (this.FileName);
			if (!string.IsNullOrEmpty (json))
			{
				try
				{
					this.mData = JObject.Parse (json);
				}
				catch
				{
					this.mData = new JObject ();
					return false;
				}
			}
			return this.mData != null;
		}

		public virtual bool Save()
		{
			// Nothing is written while disabled or before any data exists; otherwise the whole
			// object is written out as JSON text.
			if (!this.Enabled)
			{
				return false;
			}
			if (this.mData == null)
			{
				return false;
			}
			using (SaveStream ss = SaveStream.OpenWrite (this.FileName))
			{
				ss.Write (this.mData.ToString ());
				return true;
			}
		}
	}

	public static class LocalStorageExtensions
	{
		public static LocalStorageComponent GetLocalStorage(this World world)
		{
			return world.GetGlobalComponent<LocalStorageComponent>();
		}

		/// <summary>
		/// The world's data provider is its local storage.
		/// </summary>
		public static IDataProvider GetDataProvider(this World world)
		{
			return world.GetLocalStorage();
		}
	}
}
