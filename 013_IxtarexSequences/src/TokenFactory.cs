/*
 * Registry that maps operator text and type to a factory creating fresh operator tokens. The
 * static constructor scans the executing assembly once, before first use. It registers every
 * OperatorToken type that carries exactly one OperatorAttribute, under both its type and its
 * attribute name. The tokenizer calls FromName with the text from ReadOperator, then CreateToken,
 * so each occurrence gets its own instance. Lookups of unknown names or types return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

//###############################
namespace Ixtarex.Sequences
{
    //-------------------------------
    public class TokenFactory
	{
		//-------------------------------
		private static Dictionary<Type, TokenFactory> factories;
		private static Dictionary<string, TokenFactory> names;
		static TokenFactory()
		{
			factories = new Dictionary<Type, TokenFactory>();
			names = new Dictionary<string, TokenFactory>();
			CreateAssemblyFactories(Assembly.GetExecutingAssembly());
		}

		//-------------------------------
		private static void CreateAssemblyFactories(Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (typeof(OperatorToken).IsAssignableFrom(type) == true)
				{
					object[] attributes = type.GetCustomAttributes(typeof(OperatorAttribute), true);
					if (attributes.Length == 1)
					{
						CreateFactory(type, ((OperatorAttribute)attributes[0]).Name);
					}
				}
			}
		}

		//-------------------------------
		private static TokenFactory CreateFactory(Type type, string name)
		{
			TokenFactory factory = new TokenFactory(type);
			factories.Add(type, factory);
			// Dictionary.Add throws on a duplicate key. Two classes declaring the same operator
			// text therefore make the static constructor fail, surfacing as
			// TypeInitializationException on first use.
			names.Add(name, factory);
			factory.Name = name;
			return factory;
		}

		//-------------------------------
		private TokenFactory(Type type)
		{
			TokenType = type;
			// Name starts as the class name, and CreateFactory replaces it with the operator text.
			Name = type.Name;
		}

		//-------------------------------
		public Token CreateToken()
		{
			// Activator.CreateInstance needs a public parameterless constructor, which each
			// operator class shown has.
			return (Token)Activator.CreateInstance(TokenType);
		}

		//-------------------------------
		public static TokenFactory FromType(Type type)
		{
			TokenFactory factory = null;
			factories.TryGetValue(type, out factory);
			return factory;
		}

		//-------------------------------
		public static TokenFactory FromName(string name) {
			TokenFactory factory = null;
			names.TryGetValue(name, out factory);
			return factory;
		}

		//-------------------------------
		public static TokenFactory FromToken(Token token)
		{
			return TokenFactory.FromType(token.GetType());
		}

		//-------------------------------
		public Type TokenType { get; private set; }

		//-------------------------------
		public string Name { get; private set; }
	}
}
