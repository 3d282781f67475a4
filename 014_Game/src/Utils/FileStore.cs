using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace Game.Utils
{
    public static class FileStore
    {
        /// <summary>
        /// Reads a semicolon-separated table into new T instances. The first line is the header of
        /// property names, and each later line becomes one object. A missing file, or a stream that
        /// cannot be read, yields an empty sequence.
        /// </summary>
        public static IEnumerable<T> FromCSV<T>(string filePath)
        {
            List<T> items = new List<T>();
            if (TalrolinStream.Exists(filePath))
            {
                using (var stream = AssetStream.OpenRead(filePath, false))
                {
                    if (stream.IsOpen && stream.CanRead)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string[] propertiesName = null;
                            while (!reader.EndOfStream)
                            {
                                string line = reader.ReadLine();
                                if (propertiesName == null)
                                {
                                    // The header is split once and reused for every row, so column
                                    // order comes from the file and not from the declaration order
                                    // of the properties.
                                    propertiesName = line.Split(';');
                                    continue;
                                }
                                string[] data = line.Split(';');
                                // Activator.CreateInstance needs a public parameterless
                                // constructor on T. Without one, the call throws.
                                var obj = Activator.CreateInstance(typeof(T));
                                PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                                int index = 0;
                                
                                // A row with more fields than header names runs index past
                                // propertiesName and throws IndexOutOfRangeException. A row with
                                // fewer fields leaves the remaining properties at their defaults.
                                foreach (var item in data)
                                {
                                    // The match is exact and case-sensitive against public
                                    // instance properties. Public fields are never filled.
                                    PropertyInfo prop = properties.Where(p => p.Name.Equals(propertiesName[index])).FirstOrDefault();
                                    if (prop != null)
                                    {
                                        if (prop.CanRead && prop.CanWrite)
                                        {
                                            // Read-only or write-only properties are skipped
                                            // silently. Each field is converted to the property
                                            // type, or its underlying type for nullables, with the
                                            // current culture; enums parse by name or number.
                                            // Fields that do not convert leave the default.
                                            Type targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                                            try
                                            {
                                                object value = targetType.IsEnum ? Enum.Parse(targetType, item) : Convert.ChangeType(item, targetType);
                                                prop.SetValue(obj, value);
                                            }
                                            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // One unknown header name throws away every row already
                                        // parsed, so the caller gets an empty list rather than a
                                        // partial one.
                                        items.Clear();
                                        return items;
                                    }
                                    index++;
                                }
                                items.Add((T)obj);
                            }
                        }
                    }
                }
            }
            return items.AsEnumerable();
        }

        /// <summary>
        /// Writes items as a semicolon-separated table, with a header line followed by one line per
        /// item. Values are not quoted or escaped, so a value that contains ';' or a newline shifts
        /// the columns on reload. Any exception is passed on to the caller, so a failed write is
        /// reported.
        /// </summary>
        public static void ToCSV<T>(IEnumerable<T> items, string filePath, bool tryConcatList = false, List<string> overrideHeaderNames = null)
        {
            try
            {
                using (var stream = AssetStream.OpenWrite(filePath, false))
                {
                    if (stream.IsOpen && stream.CanWrite)
                    {
                        DataTable dataTable = new DataTable(typeof(T).Name);

                        //Get all the properties
                        PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        // The override list replaces the header only when it has at least as many
                        // names as there are properties. Otherwise the property names are used.
                        if (overrideHeaderNames != null && 
                            overrideHeaderNames.Count >= Props.Length)
                        {
                            foreach (var name in overrideHeaderNames)
                            {
                                dataTable.Columns.Add(name, typeof(string));
                            }
                        }
                        else
                        {
                            foreach (PropertyInfo prop in Props)
                            {
                                // When tryConcatList is set, List<T> properties become a single
                                // string column holding the elements joined by spaces.
                                if (tryConcatList && prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    dataTable.Columns.Add(prop.Name, typeof(string));
                                }
                                else
                                {
                                    dataTable.Columns.Add(prop.Name, prop.PropertyType);
                                }
                            }
                        }

                        //Write Data in columns
                        foreach (T item in items)
                        {
                            // The row holds exactly one value per property. With an override list
                            // longer than Props, DataTable fills the extra columns with their
                            // defaults.
                            var values = new object[Props.Length];
                            for (var i = 0; i < Props.Length; i++)
                            {
                                if (tryConcatList && Props[i].PropertyType.IsGenericType && Props[i].PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    var sb = new StringBuilder();
                                    // A null list here throws, and the exception reaches the
                                    // caller, so nothing at all is written.
                                    List<object> listItems = ((System.Collections.IEnumerable)Props[i].GetValue(item, null)).Cast<object>().ToList();
                                    foreach (var obj in listItems)
                                    {
                                        // Each element is followed by a space, including the last.
                                        // For example, [1,2] becomes "1 2 ".
                                        sb.Append(obj).Append(" ");
                                    }
                                    string listText = sb.ToString();
                                    values[i] = listText;
                                }
                                else
                                {
                                    //inserting property values to datatable rows
                                    values[i] = Props[i].GetValue(item, null);
                                }
                            }
                            dataTable.Rows.Add(values);
                        }

                        //Write dataTable to csv
                        StringBuilder fileContent = new StringBuilder();

                        foreach (var col in dataTable.Columns) fileContent.Append(col.ToString() + ";");
                        // Turns the trailing ';' into a line break. With no columns at all, Length
                        // - 1 is -1 and Replace throws.
                        fileContent.Replace(";", Environment.NewLine, fileContent.Length - 1, 1);

                        foreach (DataRow dr in dataTable.Rows)
                        {
                            foreach (var column in dr.ItemArray)
                            {
                                // DBNull and null values from DataTable become empty fields.
                                fileContent.Append(column.ToString() + ";");
                            }
                            fileContent.Replace(";", Environment.NewLine, fileContent.Length - 1, 1);
                        }
                        stream.Write(fileContent.ToString());
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Dictionary value type for Write and Read. Newtonsoft fills it through the three-argument
        /// constructor, matching the parameter names to the JSON keys.
        /// </summary>
        public class Item
        {
            public int itemAmount;
            public string ItemName;
            public string ItemType;

            public Item(int itemAmount, string itemName, string itemType)
            {
                this.itemAmount = itemAmount;
                ItemName = itemName;
                ItemType = itemType;
            }
        }


        /// <summary>
        /// Binary layout: an Int32 entry count, then for each entry a length-prefixed key string
        /// and a length-prefixed JSON string for the Item. Read expects exactly this order. The
        /// encrypted form uses the same layout with Base64 ciphertext in place of the plain
        /// strings.
        /// </summary>
        public static void Write(Dictionary<string, Item> dictionary, string file, bool encrypted = false)
        {
            // If the file exists remove it : otherwise item counter will be computed wrong (it would not be synchronized)
            if (File.Exists(file))
                File.Delete(file);

            // Encryption key and IV (placeholder values)
            byte[] encrypt1 = new byte[16];
            byte[] encrypt2 = new byte[16];

            // Deleting first matters because File.OpenWrite does not truncate. A shorter new
            // payload would otherwise leave old bytes after the last entry.
            using (var fileStream = File.OpenWrite(file))
            {
                using (var writer = new BinaryWriter(fileStream))
                {
                    writer.Write(dictionary.Count);

                    foreach (KeyValuePair<string, Item> kv in dictionary)
                    {
                        if (!encrypted)
                        {
                            writer.Write(kv.Key);
                            writer.Write(JsonConvert.SerializeObject(kv.Value));
                        }
                        else
                        {
                            // Read must use the same key and IV arrays, or decryption fails.
                            string key = EncryptString(kv.Key, encrypt1, encrypt2).ToString();
                            string cnt = EncryptString(JsonConvert.SerializeObject(kv.Value), encrypt1, encrypt2).ToString();

                            writer.Write(key);
                            writer.Write(cnt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of Write. A missing file yields an empty dictionary. A truncated file makes
        /// BinaryReader throw EndOfStreamException. A duplicate key overwrites the earlier value,
        /// so the last one wins.
        /// </summary>
        public static Dictionary<string, Item> Read(string file, bool encrypted = false)
        {
            Dictionary<string, Item> ret = new Dictionary<string, Item>();

            if (!File.Exists(file))
            {
                return ret;
            }

            // Encryption key and IV (placeholder values)
            byte[] encrypt1 = new byte[16];
            byte[] encrypt2 = new byte[16];

            using (var fileStream = File.OpenRead(file))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        if (!encrypted)
                        {
                            string key = reader.ReadString();
                            Item val = JsonConvert.DeserializeObject<Item>(reader.ReadString());
                            ret[key] = val;
                        }
                        else
                        {
                            string key = DecryptString(reader.ReadString(), encrypt1, encrypt2);
                            string strItem = DecryptString(reader.ReadString(), encrypt1, encrypt2);

                            
                            Item val = JsonConvert.DeserializeObject<Item>(strItem);
                            ret[key] = val;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// AES with the library defaults, CBC mode and PKCS7 padding. The key must be 16, 24 or 32
        /// bytes and the IV must be 16 bytes. Input is ASCII-encoded, so any non-ASCII character
        /// becomes '?' and does not survive the round trip.
        /// </summary>
        public static string EncryptString(string plainText, byte[] key, byte[] iv)
        {
            // Instantiate a new Aes object to perform string symmetric encryption
            Aes encryptor = Aes.Create();

            // Set key and IV
            encryptor.Key = key;
            encryptor.IV = iv;

            // Instantiate a new MemoryStream object to contain the encrypted bytes
            MemoryStream memoryStream = new MemoryStream();

            // Instantiate a new encryptor from our Aes object
            ICryptoTransform aesEncryptor = encryptor.CreateEncryptor();

            // Instantiate a new CryptoStream object to process the data and write it to the 
            // memory stream
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryptor, CryptoStreamMode.Write);

            // Convert the plainText string into a byte array
            byte[] plainBytes = Encoding.ASCII.GetBytes(plainText);

            // Encrypt the input plaintext string
            cryptoStream.Write(plainBytes, 0, plainBytes.Length);

            // Complete the encryption process
            cryptoStream.FlushFinalBlock();

            // Convert the encrypted data from a MemoryStream to a byte array
            byte[] cipherBytes = memoryStream.ToArray();

            // Close both the MemoryStream and the CryptoStream
            memoryStream.Close();
            // Closing the MemoryStream first is harmless here because the bytes were already
            // copied out with ToArray.
            cryptoStream.Close();

            // Convert the encrypted byte array to a base64 encoded string
            string cipherText = Convert.ToBase64String(cipherBytes, 0, cipherBytes.Length);

            // Return the encrypted data as a string
            return cipherText;
        }

        /// <summary>
        /// Reverses EncryptString and needs the same key and IV. Input that is not valid Base64
        /// throws FormatException. A wrong key or damaged data throws CryptographicException from
        /// FlushFinalBlock. The finally block runs in both cases.
        /// </summary>
        public static string DecryptString(string cipherText, byte[] key, byte[] iv)
        {
            // Instantiate a new Aes object to perform string symmetric encryption
            Aes encryptor = Aes.Create();

            // Set key and IV
            encryptor.Key = key;
            encryptor.IV = iv;

            // Instantiate a new MemoryStream object to contain the decrypted bytes
            MemoryStream memoryStream = new MemoryStream();

            // Instantiate a new decryptor from our Aes object
            ICryptoTransform aesDecryptor = encryptor.CreateDecryptor();

            // Instantiate a new CryptoStream object to process the data and write it to the 
            // memory stream
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesDecryptor, CryptoStreamMode.Write);

            // Will contain decrypted plaintext
            string plainText = String.Empty;
            try
            {
                // Convert the ciphertext string into a byte array
                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                // Decrypt the input ciphertext string
                cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);

                // Complete the decryption process
                cryptoStream.FlushFinalBlock();

                // Convert the decrypted data from a MemoryStream to a byte array
                byte[] plainBytes = memoryStream.ToArray();

                // Convert the decrypted byte array to string
                plainText = Encoding.ASCII.GetString(plainBytes, 0, plainBytes.Length);
            }
            finally
            {
                // Close both the MemoryStream and the CryptoStream
                memoryStream.Close();
                cryptoStream.Close();
            }

            // Return the decrypted data as a string
            return plainText;
        }
    }
}
