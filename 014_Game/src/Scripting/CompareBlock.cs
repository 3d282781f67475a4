/*
 * Sequence block that, when run, compares parameters A and B and fires at most one of three
 * outputs: less, greater or equal. Numbers of mixed types are widened to double first; otherwise
 * A's own IComparable decides, falling back to B's with the outcome mirrored. If neither value is
 * comparable, or the comparison throws, no output fires.
 */
using System;
using Ixtarex.Sequences;


namespace Game.Scripting
{
   [SequenceBlock("Compare", "Action/Flow")]
   public class CompareBlock : ActionBlock
   {
      Connection _in = null;
      Connection _outLessThan = null;
      Connection _outGreaterThan = null;
      Connection _outEqualTo = null;
      Connection _paramA = null;
      Connection _paramB = null;
      public CompareBlock() : base()
      {
         this.Text = "Comparison";
         _in = AddInput("in");
         _outLessThan = AddOutput("A < B");
         _outGreaterThan = AddOutput("A > B");
         _outEqualTo = AddOutput("A = B");
         _paramA = AddParameter("A", typeof(object));
         _paramB = AddParameter("B", typeof(object));
      }

      public override void Run(Connection input, IScriptContext context, RunResult r)
      {
         // Both values are read from the context on each run; the null-conditional checks below
         // let a null value skip the numeric widening, since a null type gives TypeCode.Empty.
         var valueA = _paramA.GetValue(context);
         var valueB = _paramB.GetValue(context);
         try
         {
            // Numbers of different types, e.g. an int against a float, are compared by value.
            if (Type.GetTypeCode(valueA?.GetType()) is >= TypeCode.SByte and <= TypeCode.Decimal
               && Type.GetTypeCode(valueB?.GetType()) is >= TypeCode.SByte and <= TypeCode.Decimal
               && valueA.GetType() != valueB.GetType())
            {
               // Example: A = 3 (int) and B = 2.5f (float) become 3.0 and 2.5, so the "A > B"
               // output fires; numbers of the same type skip this and use their own CompareTo.
               valueA = Convert.ToDouble(valueA);
               valueB = Convert.ToDouble(valueB);
            }
            if (valueA is IComparable)
            {
               // CompareTo throws ArgumentException for other different types, e.g. a string
               // against a number; this is caught and no output fires.
               var value = ((IComparable)valueA).CompareTo(valueB);
               if (value < 0)
               {
                  r.Set(_outLessThan, BehaviorTreeFlowResult.Success);
               }
               else if (value > 0)
               {
                  r.Set(_outGreaterThan, BehaviorTreeFlowResult.Success);
               }
               else
               {
                  r.Set(_outEqualTo, BehaviorTreeFlowResult.Success);
               }
            }
            else if (valueB is IComparable)
            {
               // B is compared against A, so the sign is reversed: B.CompareTo(A) < 0 means A > B.
               // Reached when A is null or not comparable; e.g. A null and B = 5 gives a positive
               // result, so "A < B" fires.
               var value = ((IComparable)valueB).CompareTo(valueA);
               if (value < 0)
               {
                  r.Set(_outGreaterThan, BehaviorTreeFlowResult.Success);
               }
               else if (value > 0)
               {
                  r.Set(_outLessThan, BehaviorTreeFlowResult.Success);
               }
               else
               {
                  r.Set(_outEqualTo, BehaviorTreeFlowResult.Success);
               }
            }
         }
         catch (Exception)
         {
         }
      }
   }
}
