/*
 * Modulo behind the % operator of DecimalToken and Vector3Token, giving a remainder in the range
 * [0, divisor).
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Ixtarex.Sequences
{
	public class ExpressionHelper
	{
		//-------------------------------
		public static float CustomModulo(float _dividend, float _divisor, bool forceInteger = true)
		{
			double dividend = _dividend;
			double divisor = _divisor;

			if (forceInteger)
			{
				dividend = Math.Truncate(dividend);
				divisor = Math.Truncate(divisor);
			}

			// Any divisor below 0.000001, including every negative one, returns 0. With
			// truncation, any divisor below 1, such as 0.5, returns 0 as well.
			if (divisor < 0.000001f)
            {
                const string error = "Invalid divisor in modulo expression '{0} % {1}'. Returning 0.";

                try
                {
                    throw new SequenceException(string.Format(error, dividend, divisor));
                }
                catch (SequenceException)
                {
                }
                
				return 0;
			}

			double d = (double)dividend / divisor;
			// Floor-based: for -7 % 3, d is -2.33 and its floor is -3, so 0.67 * 3 rounds to 2,
			// not -1.
			double remains = (d - Math.Floor(d)) * divisor;
			if (forceInteger)
				remains = Math.Round(remains, MidpointRounding.AwayFromZero);

			return (float)remains;
		}
	}
}
