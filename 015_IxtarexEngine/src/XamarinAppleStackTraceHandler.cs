using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Class that is used to fix the reporting of managed stack traces on the Apple devices.
    /// Because ios is NetCore we cant use the stackTrace functions that unity C++ uses so we use Reflection.
    /// Reflection is used to get the internal information of the exception
    /// </summary>
    internal class XamarinAppleStackTraceHandler
    {
        /// <summary>
        /// Method used to get the instruction pointer
        /// </summary>
        private MethodInfo getMethodAddressFn;

        /// <summary>
        /// private field containing an array of stack traces
        /// </summary>
        private FieldInfo capturedTraceField;

        /// <summary>
        /// private field containing an array of stack frames
        /// </summary>
        private FieldInfo framesField;
               
        /// <summary>
        /// Stands in for a frame with no address, both for null frames and for padding lines that
        /// have no frame, so the native side always gets a zero address rather than a missing
        /// entry.
        /// </summary>
        private readonly IntPtr EMPTY_LINE_PTR = IntPtr.Zero;

        /// <summary>
        /// Constructor loads private fields with reflection
        /// </summary>
        internal XamarinAppleStackTraceHandler()
        {
            // These are non-public runtime members looked up by name; on a runtime without them
            // the lookup returns null and AbortWithAppleCrashReport returns without reporting.
            getMethodAddressFn = (typeof(StackFrame)).GetMethod("GetMethodAddress", BindingFlags.Instance | BindingFlags.NonPublic);
            capturedTraceField = (typeof(StackTrace)).GetField("captured_traces", BindingFlags.Instance | BindingFlags.NonPublic);
            framesField = (typeof(StackTrace)).GetField("frames", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Method called by the errorHandling managed delegate
        /// </summary>
        /// <param name="ex"></param>
        internal void AbortWithAppleCrashReport(Exception ex)
        {
            // Any missing reflected member makes the later Invoke or GetValue calls fail, so the
            // report is skipped entirely instead of throwing from inside error handling.
            if (getMethodAddressFn == null || capturedTraceField == null || framesField == null)
            {
                return;
            }

            // getting every pointer for each line 
            List<IntPtr> instructionPointers = GetInstructionPointers(ex);
            // getting frame list
            List<string> lines  = GetStackTraceString(ex).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
       
            while (instructionPointers.Count > lines.Count) lines.Add("---");

            while (lines.Count > instructionPointers.Count) instructionPointers.Add(EMPTY_LINE_PTR);

            // Both arrays must have the same length because the native call takes one count for
            // addresses, strings and offsets alike.
            IntPtr[] arr = instructionPointers.ToArray();            
            string[]  instructionStrings= lines.ToArray();

            // converting every instruction line to a byte array. We need to copy all byte arrays
            // onto a global long byte array for passing it to the unity function        
            List<byte> textBuilder = new List<byte>();
            // Each offset is a byte index into stringsArray where one line starts; for lines "ab"
            // and "c" the buffer is a,b,0,c,0 and the offsets are 0 and 3.
            List<IntPtr> offsets = new List<IntPtr>();
            foreach (string s in instructionStrings)
            {
                // convering the string into a byte array
                byte[] oneString = Encoding.UTF8.GetBytes(s);
                // adding a pointer to the current global array
                offsets.Add((IntPtr)textBuilder.Count);
                // copying the array onto the global array. Size of oneString may be different
                textBuilder.AddRange(oneString);
                // The terminator lets the native side read each line as a C string starting at its
                // offset.
                textBuilder.Add(0); // adding terminator
            }

            byte[] stringsArray = textBuilder.ToArray();
            IntPtr[] offsetsArray = offsets.ToArray();

            // The arrays are pinned only for the duration of the call, so the native code must not
            // keep these pointers after it returns.
            unsafe
            {
                // Taking element 0 throws on an empty array; this relies on the padding above
                // leaving at least one line or address.
                fixed(byte* stringsPin=&stringsArray[0])
                fixed(IntPtr* offsetsPin=&offsetsArray[0])
                fixed(IntPtr* arrpin=&arr[0])
                MainLoop.AbortWithObjectiveC(ex.ToString(), ex.StackTrace, (IntPtr)arrpin, (IntPtr)stringsPin,(IntPtr)offsetsPin, arr.Length);
            }
        }

        /// <summary>
        /// Builds the text innermost exception first, matching the order GetInstructionPointers
        /// uses, so that line i pairs with address i.
        /// </summary>
        private string GetStackTraceString(Exception e)
        {
            string temp = "";
            if (e.InnerException != null)
            {
                temp = temp + GetStackTraceString(e.InnerException);
                if (temp.EndsWith(Environment.NewLine) == false)
                {
                    temp += Environment.NewLine;
                }
                // This separator line takes the place of the zero address that
                // GetInstructionPointers inserts between an inner exception and its outer one.
                temp = temp + " --- End of inner exception stack trace ---";
                temp += Environment.NewLine;
            }
            temp += new StackTrace(e).ToString();
            // Every section ends with a newline so the next section starts on its own line after
            // the split.
            if (temp.EndsWith(Environment.NewLine) == false)
            {
                temp += Environment.NewLine;
            }
            return temp;
        }


        /// <summary>
        /// Create a list containing the instruction pointer of every stack frame.
        /// Exception instance may contain an InnerException field. 
        /// This function may be recursive.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private List<IntPtr> GetInstructionPointers(Exception ex)
        {
            List<IntPtr> lines = new List<IntPtr>();
            // handling inner exceptions
            if (ex.InnerException != null)
            {
                // Inner frames come first, then a zero separator for the separator line that
                // GetStackTraceString always writes, even when the inner exception has no frames.
                List<IntPtr> since = GetInstructionPointers(ex.InnerException);           
                lines.AddRange(since);
                // emtpy line to see what exception is inner in the unity tracing
                lines.Add(EMPTY_LINE_PTR);
            }

            foreach (StackFrame frame in GetStackFrames(ex))
            {
                // if the stackFrame was null in C# cast it to 0x0 instruction pointer
                // because Unity may not recognise null pointers
                if (frame == null)
                {
                    lines.Add(EMPTY_LINE_PTR);
                }
                else
                {
                    // The frame's native address is the method start plus the native offset within
                    // it, for example 0x1000 + 0x24 = 0x1024.
                    long methodAddress = (long)getMethodAddressFn.Invoke(frame, null);
                    int offset = frame.GetNativeOffset();
                    lines.Add((IntPtr)(methodAddress+offset));                    
                }
            }

            return lines;
        }

        /// <summary>
        /// Get the stackframes from an Exception
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private List<StackFrame> GetStackFrames(Exception ex)
        {
            return GetStackFramesFromTrace(new StackTrace(ex));
        }

        /// <summary>
        /// This retrieves the stack trace from C#
        /// The constructor for StackTrace contains a lot of business logic, so we have to
        /// pull those out with reflection: 
        /// https://github.com/mono/mono/blob/c8b1fa00195bc1c2014b3a9457b005a681e173c5/mcs/class/corlib/System.Diagnostics/StackTrace.cs#L283-L313
        /// 
        /// They don't exist in the .NET 2.0 profile stuff, so they are some extra
        /// reflection calls that we actually need to make 
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        private List<StackFrame> GetStackFramesFromTrace(StackTrace st)
        {
            List<StackFrame> lines = new List<StackFrame>();
            // Compares the raw frames field with GetFrames; only when their lengths agree are
            // captured traces walked, each followed by a null separator.
            var frames = framesField.GetValue(st) as StackFrame[];
            var framesNow = st.GetFrames();

            // A null array on either side counts as length zero.
            if ((frames?.Length ?? 0) == (framesNow?.Length ?? 0))
            {
                if (capturedTraceField.GetValue(st) is StackTrace[] captured && captured != null)
                {
                    foreach (var c in captured)
                    {
                        if (c != null)
                        {
                            var since = GetStackFramesFromTrace(c);
                            lines.AddRange(since);
                            // emtpy line to see what exception is inner in the unity tracing
                            if (since.Count > 0)
                                lines.Add(null);
                        }
                    }
                }
            }
            if (framesNow != null)
                lines.AddRange(framesNow);

            return lines;
        }
    }
}
