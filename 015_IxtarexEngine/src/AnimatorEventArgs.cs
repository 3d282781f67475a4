/*
 * Parses an animator event string into a name and, when it has a parenthesised part, a list of
 * trimmed comma-separated arguments, and stores the elapsed time with them.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{    
    public class AnimatorEventArgs : EventArgs
    {    
        public const string ClipEnd = "clipEnd";            
            
        public AnimatorEventArgs(String eventStr, float elapsedTime)
        {
            int index = eventStr.IndexOf('(');

            if (index != -1)
            {
                Name = eventStr.Substring(0, index).Trim();
                                         
                Arguments = new List<string>();
                
                // Trailing whitespace and then every trailing ')' are stripped before taking the
                // text after '('. For example, "play(a, b)" gives Name "play" and Arguments ["a",
                // "b"]. "f()" gives a single empty argument.
                string arguments = eventStr.TrimEnd().TrimEnd(')').Substring(index + 1);
                
                foreach (string argument in arguments.Split(','))
                {
                    Arguments.Add(argument.Trim());
                }                                     
            }
            else
            {
                // Without '(' the name is kept untrimmed and Arguments stays null, so callers must
                // null-check it.
                Name = eventStr;
                Arguments = null;
            }

            ElapsedTime = elapsedTime;
        }

        public string Name { get; set; }        
        public List<string> Arguments { get; set; }        
        public float ElapsedTime { get; set; }
    }
}
