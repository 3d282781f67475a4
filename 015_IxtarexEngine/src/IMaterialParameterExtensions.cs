using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Extensions to IMaterialParameter
	/// </summary>
	public static class IMaterialParameterExtensions
	{
		/// <summary>
		/// Gets the value of a material parameter as a boxed object
		/// </summary>
		public static object GetValueObject(this IMaterialParameter parameter)
		{
			// The array branch returns List copies, so a caller that mutates the result does not
			// change the parameter. SetValueObject expects the same List types back.
			Type type = parameter.GetValueType();
			//array
			if (parameter.GetArraySize() > 1)
			{
				// Color, Color32 and texture arrays are not handled here and fall through to null,
				// as do unknown types.
				if (type == typeof(int)) return parameter.GetIntArray().ToList();
				if (type == typeof(float)) return parameter.GetFloatArray().ToList();
				if (type == typeof(Vector2)) return parameter.GetVector2Array().ToList();
				if (type == typeof(Vector3)) return parameter.GetVector3Array().ToList();
				if (type == typeof(Vector4)) return parameter.GetVector4Array().ToList();
				if (type == typeof(Matrix4)) return parameter.GetMatrix4Array().ToList();
			}
			else //plain values
			{
				if (type == typeof(Color32)) return parameter.GetColor32();
				if (type == typeof(int)) return parameter.GetInt();
				if (type == typeof(float)) return parameter.GetFloat();
				if (type == typeof(Vector2)) return parameter.GetVector2();
				if (type == typeof(Vector3)) return parameter.GetVector3();
				if (type == typeof(Vector4)) return parameter.GetVector4();
				if (type == typeof(Matrix4)) return parameter.GetMatrix4();
				if (type == typeof(Color)) return parameter.GetColor();
				if (typeof(Texture).IsAssignableFrom(type)) return parameter.GetTexture();
			}
			//not supported
			return null;
		}

		/// <summary>
		/// Sets the value of a material parameter with a boxed value
		/// </summary>
		/// <param name="value">
		/// An appropriate boxed value (eg. Color for IMaterialParameter.Color). The other ways are the same as set. 
		/// Can be null for textures to use the defeault value.
		/// </param>
		public static void SetValueObject(this IMaterialParameter parameter, object value)
		{
			Type type = parameter.GetValueType();
			//array
			if (parameter.GetArraySize() > 1)
			{
				// The value must be a List of exactly the element type. An array or another
				// collection throws InvalidCastException. Matrix4 arrays have no case here and are
				// silently ignored.
				if (type == typeof(int)) { parameter.SetValue(((List<int>)value).ToArray()); return; }
				if (type == typeof(float)) { parameter.SetValue(((List<float>)value).ToArray()); return; }
				if (type == typeof(Vector3)) { parameter.SetValue(((List<Vector3>)value).ToArray()); return; }
				if (type == typeof(Vector2)) { parameter.SetValue(((List<Vector2>)value).ToArray()); return; }
				if (type == typeof(Vector4)) { parameter.SetValue(((List<Vector4>)value).ToArray()); return; }
			}
			else //plain values
			{
				// Unboxing needs the exact type: a boxed double for a float parameter throws
				// InvalidCastException. A null value throws for every case except the texture one.
				if (type == typeof(int)) { parameter.SetValue((int)value); return; }
				if (type == typeof(float)) { parameter.SetValue((float)value); return; }
				if (type == typeof(Vector3)) { parameter.SetValue((Vector3)value); return; }
				if (type == typeof(Color32)) { parameter.SetValue((Color32)value); return; }
				if (type == typeof(Color)) { parameter.SetValue((Color)value); return; }
				if (type == typeof(Vector2)) { parameter.SetValue((Vector2)value); return; }
				if (type == typeof(Vector4)) { parameter.SetValue((Vector4)value); return; }
				if (type == typeof(Matrix4[])) { parameter.SetValue((Matrix4[])value); return; }
				if (type == typeof(Matrix4)) { parameter.SetValue((Matrix4)value); return; }
				if (typeof(Texture).IsAssignableFrom(type)) { parameter.SetValue((Texture)value); return; }
			}
			//not supported
		}

		/// <summary>
		/// Sets the texture of a material parameter from a string
		/// </summary>
		/// <param name="value">
		/// - empty or null = remove texture,
		/// - "themename#colorname" = solid color
		/// - anything else is a path, and if the file doesn't exist then it'd be a different value
		/// </param>
		public static void SetTexture(this IMaterialParameter parameter, string value)
		{
			// On exit the handle and texture are always released, so SetValueTexture must take its
			// own reference to the handle.
			IntPtr handle = IntPtr.Zero;
			Texture tex = null;
			try
			{
				//set
				if (!string.IsNullOrEmpty(value))
				{
					// A name already known to the engine wins over both the colour syntax and the
					// file path.
					handle = Texture.HandleFromName(value, out tex);
					if (handle == IntPtr.Zero)
					{
						// Only the text from '#' onward is parsed, so "theme#ff0000" parses
						// "#ff0000". The theme part is not looked at here.
						var hashchar = value.IndexOf('#');
						if (hashchar >= 0)
						{
							Color32 c = Color32.Gray;
							// If parsing fails, c holds whatever TryParseHex leaves in it, not
							// necessarily the Gray set above.
							Color32.TryParseHex(value.Substring(hashchar), out c);
							var format = parameter.GetMetadata("SRGB") == "true" ? PixelFormat.SRgba8 : PixelFormat.Rgba8;
							if (parameter.GetValueType() == typeof(Texture2DArray))
							{
								tex = Texture2DArray.FromSolidColor(c.ToColor(), format);
								handle = tex.Handle;
							}
							else
							{
								tex = Texture2D.FromSolidColor(c.ToColor(), format);
								handle = tex.Handle;
							}
						}
						else if (TalrolinStream.Exists(value))
						{
							// Mipmaps are on by default. NOMIPMAP removes them after SRGB is
							// added, so both flags can apply together.
							var options = Texture.CreateOptions.CreateMipmaps;

							if (parameter.GetMetadata("SRGB") == "true")
								options |= Texture.CreateOptions.SRGB;
							if (parameter.GetMetadata("NOMIPMAP") == "true")
								options &= ~Texture.CreateOptions.CreateMipmaps;

							handle = Texture.HandleFromFile(value, out tex, options);
							TextureWrap.Modes mode;
							// WRAPMODE must be an enum member name or number. A missing or invalid
							// value leaves the texture's wrap mode untouched.
							if (Enum.TryParse(parameter.GetMetadata("WRAPMODE"), out mode))
							{
								if (tex == null)
									tex = Texture.FromHandle(handle, true);
								if (tex != null)
									tex.WrapMode = new TextureWrap(mode);
							}
						}
					}
				}

				// When value is empty, or no texture could be found or created, handle stays zero
				// and the texture is cleared.
				parameter.SetValueTexture(handle);
			}
			finally
			{
				// Exactly one release path runs. A wrapper object owns the handle and disposes it;
				// otherwise the raw handle is released.
				if (tex == null)
					Texture.ReleaseTextureHandle(handle);
				tex?.Dispose();
			}
		}

		/// <summary>
		/// Gets parameters metadata
		/// </summary>
		public static T GetMetadata<T>(this IMaterialParameter parameter, string key, T defaultValue = default(T))
		{
			// The stored object is cast, not converted. A string metadata value read as bool or
			// int throws InvalidCastException.
			object name = parameter.GetMetadata(key);
			if (name == null)
				return defaultValue;
			return (T)name;
		}
	}
}
