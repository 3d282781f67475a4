using System;

namespace Ixtarex.Util
{
	public static class UriExtensions
	{
		/// <summary>
		/// The parameters of the URI's query, unescaped; a parameter with no '=' has a null value.
		/// </summary>
		public static NameValueCollection ParseQueryString(this Uri uri)
		{
			var parameters = new NameValueCollection();
			foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				if (equals < 0)
					parameters.Add(Uri.UnescapeDataString(pair), null);
				else
					parameters.Add(Uri.UnescapeDataString(pair.Substring(0, equals)), Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' ')));
			}
			return parameters;
		}
	}
}
