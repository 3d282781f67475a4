/*
 * Turns a template name or path string into TName values by walking its characters with the cursor
 * helpers of SimpleParser. A path is a run of names in which only the first may be bare; every
 * later name must begin with one of the qualifier characters / . @ $ : or be a bracketed index. A
 * single name is either identifier-like or wrapped in single quotes, with two quotes standing for
 * one. Syntax problems go through Error, which throws TemplateException; the Try methods catch
 * that and return false. Current reports end of input as '\0', so a NUL character inside the text
 * also ends parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
    class TemplateNameParser : SimpleParser
    {
        public TemplateNameParser(string text)
            : base(text)
        {
        }

        public bool TryParsePath(out IEnumerable<TName> result)
        {
            try
            {
                // ToList runs the lazy iterator right away, so parse errors are thrown inside this
                // try and not later when the caller enumerates.
                result = ParsePath().ToList();
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public IEnumerable<TName> ParsePath()
        {
            var first = true;
            while (!IsEnd)
            {
                // standalone is false so no end check is made and the next name can follow
                // directly; for example "a/b.c" yields a bare a, child b and property c.
                yield return ParseName(!first, false);
                first = false;
            }
        }

        public bool TryParseName(out TName result)
        {
            try
            {
                result = ParseName();
                return true;
            }
            catch
            {
                result = TName.Empty;
                return false;
            }
        }

        public TName ParseName()
        {
            return ParseName(false);
        }

        private TName ParseName(bool requireQualifier, bool standalone=true)
        {
            if (!requireQualifier)
            {
                if (IsEnd)
                {
                    // Empty input gives a default TName and no error.
                    return new TName();
                }
                var name = Name();
                if (name != null)
                {
                    if (standalone)
                    {
                        // A standalone name must use up the whole text, so "a.b" parsed as a
                        // single name fails here.
                        Expect('\0');
                    }
                    return new TName(name, TNameType.None);
                }
            }
            // Reached when the text does not start with a bare name, or when a qualifier is
            // required.
            var qualName = QualifiedName();
            if (!qualName.IsEmpty)
            {
                if (standalone)
                {
                    Expect('\0');
                }
                return qualName;
            }
            // Error throws in the base class, so this return only runs if an override of Error
            // does not throw.
            Error("Invalid name qualifier '{0}' while parsing name '{1}'", Current, Text);
            return TName.Empty;
        }

        private TName QualifiedName()
        {
            var qualifier = CharQualifier();
            if (qualifier != '\0')
            {
                var name = Name();

                if (name != null)
                {
                    if (qualifier == '/')
                    {
                        return TName.ChildName(name);
                    }

                    if (qualifier == '.')
                    {
                        return TName.PropertyName(name);
                    }

                    if (qualifier == '@')
                    {
                        return TName.AttributeName(name);
                    }

                    if (qualifier == '$')
                    {
                        return TName.TemplateName(name);
                    }

                    if (qualifier == ':')
                    {
                        return TName.TypeName(name);
                    }
                }
                else
                {
                    Error("Expected name after qualifier '{0}' while parsing '{1}'", qualifier, Text);
                }
            }
            else
            {
                // With no qualifier character, only a bracketed index such as "[item]" is
                // accepted; anything else gives TName.Empty and ParseName reports it.
                var indexName = IndexedName();
                if (indexName != null)
                {
                    return TName.IndexName(indexName);
                }
            }
            return TName.Empty;
        }

        private string Name()
        {
            var name = UnescapedName();
            if (name == null)
            {
                name = EscapedName();
            }

            return name;
        }

        private string EscapedName()
        {
            if (Accept('\''))
            {
                var startIndex = CurrentIndex;
                // Each pass takes one character that is neither a quote nor the end, or a doubled
                // quote, and the loop stops at a single quote; "'it''s'" gives the range "it''s",
                // which becomes "it's". An unclosed quote reaches the end and fails at Expect.
                do { } while (AcceptNotAny("'\0") || Accept("''"));
                var endIndex = CurrentIndex;
                Expect('\'');
                return Range(startIndex, endIndex).Replace("''", "'");
            }

            return null;
        }

        private string UnescapedName()
        {
            int startIndex = CurrentIndex;
            // Digits and '#' are only allowed after the first character, so "1a" is not a bare
            // name and "a#1" is.
            if (char.IsLetter(Current) || Current == '_')
            {
                Advance();
            }
            else
            {
                return null;
            }

            while (char.IsLetterOrDigit(Current) || Current == '_' || Current == '#')
            {
                Advance();
            }
            int endIndex = CurrentIndex;
            return Range(startIndex, endIndex);
        }

        private char CharQualifier()
        {
            if (Current == '/' || Current == '@' || Current == '$' || Current == '.' || Current == ':')
            {
                var c = Current;
                Advance();
                return c;
            }

            return '\0';
        }

        private string IndexedName()
        {
            if (!Accept('['))
            {
                return null;
            }

            var name = Name();
            if (name == null)
            {
                // An empty index such as "[]" fails here.
                Error("Expected name in index while parsing '{0}'", Text);
            }
            Expect(']');
            return name;
        }
    }

    /// <summary>
    /// Base class for parsing algorithms.
    /// </summary>
    class SimpleParser
    {
        /// <summary>
        /// index may pass len after Advance or Expect('\0'); Current and Next guard every read.
        /// </summary>
        private int index;
        private int len;
        private string text;

        public SimpleParser(string text)
        {
            this.text = text;
            this.len = text.Length;
            this.index = 0;
        }

        protected char Current
        {
            get
            {
                // Reads past the end return '\0', which IsEnd and Expect('\0') depend on.
                if (index >= len)
                {
                    return '\0';
                }

                return text[index];
            }
        }

        protected char Next
        {
            get
            {
                if (index + 1 >= len)
                {
                    return '\0';
                }

                return text[index + 1];
            }
        }

        protected void Advance(int by = 1)
        {
            index += by;
        }

        protected bool Accept(char a)
        {
            if (Current == a)
            {
                Advance();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected bool Accept(string s)
        {
            var len = s.Length;
            // When fewer than s.Length characters remain, the comparison does not match, so a
            // partial match at the end of the text is rejected.
            if (string.CompareOrdinal(text, index, s, 0, len) == 0)
            {
                Advance(len);
                return true;
            }

            return false;
        }

        protected bool AcceptNot(char a)
        {
            if (Current != a)
            {
                Advance();
                return true;
            }

            return false;
        }

        protected bool AcceptNotAny(string a)
        {
            // Callers put '\0' in the set so that the end of input stops the loop.
            if (a.IndexOf(Current) == -1)
            {
                Advance();
                return true;
            }

            return false;
        }

        protected void Expect(char a, string errorMessage = null)
        {
            if (Current == a)
            {
                Advance();
            }
            else
            {
                if (errorMessage == null)
                {
                    errorMessage = "Syntax error: Expected '{0}', got '{1}' while parsing '{2}'";
                }
                Error(errorMessage, a, Current, Text);
            }
        }

        public bool IsEnd
        {
            get
            {
                return Current == '\0';
            }
        }

        virtual protected void Error(string message, params object[] args)
        {
            // NUL in the message is shown as "<End>", so an end-of-input error reads as "got
            // '<End>'".
            throw new TemplateException(String.Format(message, args).Replace("\0", "<End>"));
        }

        public string Range(int start, int end)
        {
            // end is exclusive; Range(2, 5) returns the three characters at positions 2 to 4.
            return text.Substring(start, end - start);
        }

        public string Text => text;

        protected int CurrentIndex { get { return index; } }
    }
}
