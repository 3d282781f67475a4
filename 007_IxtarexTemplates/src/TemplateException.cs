using System;
using System.Runtime.Serialization;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Thrown by any central exception in the Ixtarex.Template framework.
	/// </summary>
	[Serializable]
	public class TemplateException : Exception
	{
		public TemplateException()
		{
			
		}

		public TemplateException(string message) : base(message)
		{
			
		}

		public TemplateException(string message, Exception inner) : base(message, inner)
		{
			
		}

		/// <summary>
		/// Needed for binary serialization of the exception, which is marked Serializable.
		/// </summary>
		protected TemplateException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			
		}
	}
}
