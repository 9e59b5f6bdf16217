/*
 * Converts a Gregorian date with a fractional day and time-zone hours to a Modified Julian Date,
 * counting January and February as months 13–14.
 */
using System;
using System.Runtime.CompilerServices;

namespace FXKernel
{
	
	public class JDateTime
	{
		public JDateTime()
		{
		}

		public static double MJD(int 年, int 月, double 日, double tz)
		{
			double Y = 年;
			double M = 月;
			if (M < 3)
			{
				Y--;
				M += 12;
			}
			double JD = Math.Floor(365.25 * Y) + Math.Floor(Y * 0.0025) - Math.Floor(Y * 0.01) + Math.Floor(30.59 * (M - 2)) + 日 - 678912;
			return JD - tz / 24;
		}
	}


}
