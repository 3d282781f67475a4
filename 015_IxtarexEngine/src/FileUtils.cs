/*
 * Offers JSON helpers over the asset streams. Loading returns null for a missing file. The getters
 * walk a key path into the loaded token. SetValueInJsonFile reloads the file, replaces one
 * top-level key and rewrites the whole file with four-space indentation. FourCC packs a
 * four-character code into an int.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	public class FileUtils
	{
		public static JToken LoadJsonFromFile(string relativePath)
		{
			if (!TalrolinStream.Exists(relativePath))
			{
				return null;
			}
			return Json.Load(AssetStream.ReadAllText(relativePath));
		}

		public static void WriteJsonInFile(string relativePath, JToken obj)
		{
			var filePath = GameApplication.GetAbsolutePath(relativePath);
			var writer = CreateJsonWriter(relativePath);
			obj.WriteTo(writer);
			writer.Close();
		}

		public static JToken GetValueFromJsonFile(string jsonFilePath, string key) => GetValueFromJsonFile(jsonFilePath, new[] { key });

		public static T GetValueFromJsonFile<T>(string jsonFilePath, string key) => GetValueFromJsonFile<T>(jsonFilePath, new[] { key });

		public static JToken GetValueFromJsonFile(string jsonFilePath, IEnumerable<string> keys)
		{
			var token = LoadJsonFromFile(jsonFilePath);
			if (token == null)
			{
				return null;
			}

			foreach (var key in keys)
			{
				// Each key goes one level deeper: keys ["a", "b"] read token["a"]["b"].
				token = token[key];
			}
			return token;
		}

		public static T GetValueFromJsonFile<T>(string jsonFilePath, IEnumerable<string> keys)
		{
			var token = LoadJsonFromFile(jsonFilePath);
			if(token == null)
			{
				// A missing file yields default(T), such as 0 or null, instead of throwing.
				return default(T);
			}

			foreach(var key in keys)
			{
				token = token[key];
			}
			// The token reached by the last key must be a JValue, which is then converted to T.
			return token.Value<JValue>().ToObject<T>();
		}

		public static void SetValueInJsonFile(string jsonFilePath, string key, JToken newValue)
		{
			var jsonObj = LoadJsonFromFile(jsonFilePath);
			// Only a top-level key can be set; the rest of the document is written back as it was
			// loaded.
			jsonObj[key] = newValue;
			WriteJsonInFile(jsonFilePath, jsonObj);
		}

		private static JsonTextWriter CreateJsonWriter(string relativePath)
		{
			var jsonTextWriter = new CustomJsonTextWriter(new StreamWriter(AssetStream.OpenWrite(relativePath)))
			{
				Indentation = 4,
				IndentChar = ' ',
				Formatting = Formatting.Indented,
				QuoteChar = '"'
			};
			return jsonTextWriter;
		}

		public static int FourCC(string code)
		{
			if (code.Length != 4)
			{
				throw new InvalidOperationException("Invalid code length. Must be 4.");
			}
			var data = code.ToCharArray();

			// The first character lands in the lowest byte: for ASCII "ABCD" the result is
			// 0x44434241.
			return ((data[3] << 0x18)
			       | (data[2] << 0x10)
			       | (data[1] << 0x8)
			       | (data[0] << 0x0));
		}
	}
}
