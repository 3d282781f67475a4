using System;
using System.IO;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Newtonsoft.Json;


namespace Ixtarex.Util
{
	public class Utf8Checker 
	{
		/// <summary>
		/// Chekcs that the entire content of the specified file is UTF-8.
		/// </summary>
		/// <param name="fileName">The path to the file.</param>
		public bool Check(string fileName) 
		{
			// The whole file is read into memory before checking.
			using (BufferedStream stream = new BufferedStream(File.OpenRead(fileName))) return IsUtf8(stream);
		}

		/// <summary>
		/// Checks that the entire specified Stream is UTF-8.
		/// </summary>
		/// <param name="stream">The Stream to check.</param>
		public bool IsUtf8(Stream stream) 
		{
			// Start off assuming the file is smaller than 4k (Default buffer size of BufferedStream) and equal to
			// its length.
			int Size=4096;
			byte[] Buffer;
			int Length;

			while(true) 
			{
				// Create a new buffer.
				Buffer=new byte[Size];
				// The stream needs to be reset to the start since we have not checked this stream before.
				stream.Seek(0, SeekOrigin.Begin);
				// Read the entire file into the buffer, the length of the file is returned.
				Length=stream.Read(Buffer, 0, Size);
				// Check if we managed to read the entire length of the stream.
				if(Length<Size) break;
				// Nope - We might be able to read more!
				Buffer=null;
				Size<<=1; // Multiply Size by 2
			}

			// return the result.
			return IsUtf8(Buffer, Length);
		}

		/// <summary>  
		/// Determines if the passed array of bytes is valid UTF8.
		/// </summary> 
		public static bool IsUtf8(byte [] buffer, int length)
		{ 
			int position = 0; 
			int bytes = 0;
			
			// Each step advances by the length of one encoded character until the end.
			while (position < length) 
			{
				if (!IsValid(buffer, position, length, ref bytes)) 
					return false; 
				position += bytes;
			} 
			return true;
		} 
		
		/// <summary>  
		/// Determines if the passed byte is valid UTF8.
		/// </summary> 
		public static bool IsValid(byte [] buffer, int position, int length, ref int bytes)
		{
			// length is how many bytes of the buffer count; it may not exceed the buffer.
			if (length > buffer.Length)
				throw new ArgumentException("Invalid length");

			if (position > length - 1)
			{ 
				bytes = 0;
				return true; 
			} 

			byte ch = buffer[position]; 

			if (ch <= 0x7F) 
			{ 
				bytes = 1; 
				return true; 
			} 

			// Lead bytes 0xC0 and 0xC1 fall through to the final false, since they only start
			// overlong two-byte forms.
			if (ch >= 0xC2 && ch <= 0xDF) 
			{
				if (position > length - 2)
				{ 
					bytes = 0;
					return false; 
				} 

				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF)
				{ 
					bytes = 0;
					return false; 
				} 
				bytes = 2; 
				return true; 
			} 

			if (ch == 0xE0) 
			{
				if (position > length - 3)
				{ 
					bytes = 0;
					return false; 
				} 
				// After 0xE0 the second byte must be at least 0xA0, which rejects overlong
				// three-byte forms.
				if (buffer[position + 1] < 0xA0 || buffer[position + 1] > 0xBF || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
				{ 
					bytes = 0;
					return false; 
				} 
				bytes = 3; 
				return true; 
			} 

			if (ch >= 0xE1 && ch <= 0xEF) 
			{
				if (position > length - 3)
				{ 
					bytes = 0;
					return false; 
				} 

				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
				{ 
					bytes = 0;
					return false; 
				} 
				bytes = 3; 
				return true; 
			} 

			if (ch == 0xF0) 
			{
				if (position > length - 4)
				{ 
					bytes = 0;
					return false; 
				} 

				// After 0xF0 the second byte must be at least 0x90, which rejects overlong
				// four-byte forms.
				if (buffer[position + 1] < 0x90 || buffer[position + 1] > 0xBF || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
				{ 
					bytes = 0;
					return false; 
				} 
				bytes = 4; 
				return true; 
			} 

			if (ch == 0xF4) 
			{
				if (position > length - 4)
				{ 
					bytes = 0;
					return false; 
				} 

				// After 0xF4 the second byte is capped at 0x8F, which keeps the value at or below
				// U+10FFFF.
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8F || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF) 
				{ bytes = 0;
					return false; 
				} 
				bytes = 4; 
				return true; 
			} 

			if (ch >= 0xF1 && ch <= 0xF3) 
			{
				if (position > length - 4)
				{ 
					bytes = 0;
					return false; 
				} 
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
				{ 
					bytes = 0;
					return false; 
				} 

				bytes = 4; return true; 
			} 

			// Continuation bytes met as lead bytes, and lead bytes above 0xF4, are invalid.
			return false; 
		} 
	}
}
