/*
 * Wraps a dictionary so that one entry at a time can be picked and edited through a key selector
 * and a value field. Setting Key or KeyManual loads that key's value, and setting Value writes it
 * straight back into the wrapped dictionary, which is shared rather than copied.
 */
using System.ComponentModel;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Util
{
	public class EditableDictionary<TKey, TValue> where TKey : class
	{
		public delegate IDictionary<string, TKey> KeyChoicesCallback();

		private IDictionary<TKey, TValue> _dict = null;
		private TKey _key;
		private TValue _value;

		private KeyChoicesCallback _keyChoices = null;

		public IDictionary<string, TKey> KeyChoices {
			get { return _getKeyChoices(); }
		}

		private TKey FirstKey
		{
			get
			{
				TKey result = KeyChoices.Values.FirstOrDefault();
				if (null == result)
				{
					result = DefaultKey;
				}

				return result;
			}
		}

		private TKey DefaultKey
		{
			get
			{
				// A type that can hold a string gets an empty string as its fallback key; any
				// other TKey gets null.
				if (typeof(TKey).IsAssignableFrom(typeof(string)))
				{
					return (string.Empty as TKey);
				}
				else
				{
					return default(TKey);
				}
			}
		}

		[Browsable(true)]
		[Choice("KeyChoices")]
		public TKey Key {
			get { return _key; }
			set { 
				_key = value;
				_LoadValue();
			}
		}

		private IDictionary<string, TKey> _getKeyChoices()
		{
			if (null != _keyChoices)
			{
				return _keyChoices();
			}

			// Without a callback, the choices are the dictionary's own keys labelled by
			// ToString(); two keys with the same text make ToDictionary throw.
			return _dict.Keys.ToDictionary(k => k.ToString(), k => k);
		}

		[Browsable(true)]
		public TKey KeyManual {
			get { return _key; }
			set { 
				_key = value;
				_LoadValue();
			}
		}

		public IDictionary<TKey, TValue> Dictionary {
			get { return _dict; }
		}

		[Browsable(true)]
		public TValue Value {
			get { return _value; }
			set { 
				_value = value;
				_SaveValue();
			}
		}

		public EditableDictionary(IDictionary<TKey, TValue> dict, KeyChoicesCallback keyChoicesCallback)
		{
            _keyChoices = keyChoicesCallback;
			_dict = dict;
			// Going through the Key setter rather than _key also loads the value of the first
			// choice.
			Key = FirstKey;
		}

		void _LoadValue()
		{
			// A null or absent key clears the shown value to default instead of keeping the
			// previous key's value.
			if (null == _key || !_dict.TryGetValue(_key, out _value))
			{
				_value = default(TValue);
			}
		}

		void _SaveValue()
		{
			Save();
		}

		[Browsable(true)]
		[Verb]
		public void Save()
		{
			if (null != _key)
			{
				_dict[_key] = _value;
			}
		}

		[Browsable(true)]
		[Verb]
		public void Erase()
		{
			if (null != _key)
			{
				if (_dict.Remove(_key))
				{
					// Selection moves only when something was removed, and then to the first
					// remaining choice.
					Key = FirstKey;
				}
			}
		}
	}
}
