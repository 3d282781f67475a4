/*
 * Static entry point that converts between objects and template nodes through two shared contexts.
 * The global context holds the built-in converters, ending with a fallback DefaultConverter for
 * object. The default context inherits from it and receives the converters, resolvers and default
 * type name registered through this class. Contexts created without an explicit base chain to the
 * default context.
 */
using System;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Ixtarex.Templates
{
    public class TemplateActivator
    {
	    private static TemplateContext globalContext;
		private static TemplateContext defaultContext;
		private static List<ITemplateConverter> converters = new List<ITemplateConverter>();

        private static ITemplateConverter defaultConverter;

        private static ITemplateErrorHandler defaultErrorHandler = new TemplateErrorHandler() { ErrorHandler = new DefaultTemplateErrorHandler() };

        static TemplateActivator()
		{
			globalContext = new TemplateContext(false);
			globalContext.AddConverter(new ValueConverter());
			globalContext.AddConverter(new ArrayConverter());
			globalContext.AddConverter(new ListConverter());
			globalContext.AddConverter(new DictionaryConverter());
		
			defaultConverter = new DefaultConverter(typeof(object));
			// Added last, so the more specific converters earlier in the list are tried before it
			// in both directions.
			globalContext.AddConverter(defaultConverter);
			
			// Created only after the global context is fully populated, since it inherits
			// everything from it.
			defaultContext = new TemplateContext(globalContext);
		}
		
		public static object CreateInstance(TNode template, Type targetType, TemplateContext context)
		{
			if(context == null)
				context = new TemplateContext();
			
			Type convertType;
			ITemplateConverter converter = context.GetConverter(template, targetType, out convertType);
			
			// Null when no converter is found, e.g. when neither a node type nor a target type is
			// known.
			return converter?.ConvertFromTemplate(convertType, template, context);
		}

        public static TNode CreateTemplate(object instance, TemplateContext context = null)
		{
			// Delegating objects are unwrapped to the last object in their chain before
			// conversion.
			ITemplateObjectDelegate tos = instance as ITemplateObjectDelegate;
			if(tos != null)
				instance = tos.GetFinalDelegatedObject();
			
			if(instance == null)
				return new TValue(null);
			
			if(context == null)
				context = new TemplateContext();

			TNode template = context.GetConverter(instance).ConvertToTemplate(instance, context);
			
			// Only objects and values record a declared type. A name equal to the default type
			// name is dropped, because child nodes without a type fall back to that name when
			// read.
			if(template is TObject || template is TValue)
			{
				template.DeclaredType = context.ResolveNameFromType(instance.GetType());
				if(template.DeclaredType == context.DefaultTypeName)
					template.DeclaredType = null;
            }
				
			return template;
		}
		
		public static string DefaultTypeName
		{
			set 
			{ 
				defaultContext.DefaultTypeName = value; 
			}
			get
			{
				return defaultContext.DefaultTypeName;
			}
		}
		
		
		public static void AddConverter(ITemplateConverter converter)
		{
			defaultContext.AddConverter(converter);
		}
		
		public static void AddTypeResolver(ITemplateTypeResolver resolver)
		{
			defaultContext.AddTypeResolver(resolver);
		}

        internal static TemplateContext DefaultContext
        {
            get
            {
                return defaultContext;
            }
        }

        internal static TemplateContext GlobalContext
        {
            get
            {
                return globalContext;
            }
        }
    
        public static ITemplateErrorHandler DefaultErrorHandler
        {
            // The given handler is wrapped, so file and exception callbacks also mark the template
            // object with an error state.
            set { defaultErrorHandler = new TemplateErrorHandler() { ErrorHandler = value }; }
            get { return defaultErrorHandler; }
        }
	}
}
