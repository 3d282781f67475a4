/*
 * Copies HTTP requests and their content so that the same message can be sent again. Content is
 * buffered in memory first, because a sent content stream can't be read a second time.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Ixtarex.Util;
using System.IO;

namespace EngineOnline.OnlinePlatform
{
	static class HttpRequestMessageUtil
	{
		public static HttpRequestMessage Clone(this HttpRequestMessage request)
		{
			var clone = new HttpRequestMessage(request.Method, request.RequestUri)
			{
				Content = request.Content.Clone(),
				Version = request.Version
			};

			foreach (var prop in request.Properties)
			{
				clone.Properties.Add(prop);
			}

			foreach (var header in request.Headers)
			{
				clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			return clone;
		}

		/// <summary>
		/// Gets the another, dirty, less proper version of the content which can be used multiple times.
		/// </summary>
		/// <returns>The new content</returns>
		public static HttpContent Clone(this HttpContent content)
		{
			if (content == null)
				return null;

			var stream = new MemoryStream();
			// Blocks until the whole body is in memory, then rewinds so that the new StreamContent
			// reads from the start.
			content.CopyToAsync(stream).Wait();
			stream.Position = 0;

			var newCont = new StreamContent(stream);

			foreach (var header in content.Headers)
			{
				// Content headers such as Content-Type are copied; otherwise the copy would lose
				// its media type.
				newCont.Headers.Add(header.Key, header.Value);
			}

			return newCont;
		}
	}
}
