/*
 * Cursor over an expression string. Peek returns (char)0 past the end instead of throwing, and
 * Extract(start, end) returns the text from start up to, but not including, end.
 */
using System;

namespace Ixtarex.Sequences
{
	//-------------------------------
	public class TextParser
	{
		private string text;
		private int seek;

		//-------------------------------
		public TextParser(string text)
		{
			this.text = text;
			seek = 0;
		}

		//-------------------------------
		public char Peek()
		{
			if (EndOfText)
				return (char)0;

			return text[seek];
		}

		//-------------------------------
		public void MovePastWhitespace()
		{
			// Skips only the space character, unlike the tokenizer's Char.IsWhiteSpace check.
			while (!EndOfText && text[seek] == ' ')
				++seek;
		}

		//-------------------------------
		public void MoveAhead()
		{
			++seek;
		}

		//-------------------------------
		public string ReadOperator()
		{
			string op = "";
			while ("+-*/%!&|=<>".IndexOf(text[seek]) >= 0)
			{
				op += text[seek].ToString();
				++seek;
				if(EndOfText) { break; }
			}
			// The cursor must start on an operator character. After reading the run, this steps
			// back so the cursor rests on its last character, such as the '=' of '<=', for the
			// caller's MoveAhead.
			--seek;
			return op;
		}

		//-------------------------------
		public string Extract(int start, int end)
		{
			return text.Substring(start, end - start);
		}

		//-------------------------------
		public bool EndOfText
		{
			get { return seek >= text.Length; }
		}

		//-------------------------------
		public int Position
		{
			get { return seek; }
		}
	}
}
