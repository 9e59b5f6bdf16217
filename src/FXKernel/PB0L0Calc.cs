/*
 * Computes the Sun's orientation for one moment given as a local modified Julian date. The results
 * are the position angle P of the rotation axis and the latitude B0 and longitude L0 of the disk
 * centre, all in degrees. The constructor does all the work and fills the read-only properties.
 * The private helpers let every formula take and return degrees.
 */
using System;

namespace FXKernel
{
	/// <summary>
	/// 太陽の自転軸の位置角 P、日面中心の日面緯度 B0 と日面経度 L0 (度)。
	/// Carrington の要素、太陽の視黄経と黄道傾斜角による(Meeus, Astronomical Algorithms 29章)。
	/// </summary>
	public class PB0L0Calc
	{
		public double P { get; private set; }
		public double B0 { get; private set; }
		public double L0 { get; private set; }

		// mjd は tm 時の時間帯での修正ユリウス日(toMJD の値)
		public PB0L0Calc(double mjd, int tm)
		{
			// Subtracting tm hours brings the local date to UT; for example, mjd 60000.5 with tm 9
			// gives jd 2460000.625.
			double jd = mjd - tm / 24.0 + 2400000.5;
			double T = (jd - 2451545.0) / 36525.0;
			// theta grows by 360 degrees every 25.38 days, counted from jd 2398220.
			double theta = (jd - 2398220.0) * 360.0 / 25.38;
			double I = 7.25;
			double K = 73.6667 + 1.3958333 * (jd - 2396758.0) / 36525.0;

			// 太陽の真黄経
			double Ls = 280.46646 + 36000.76983 * T + 0.0003032 * T * T;
			double M = 357.52911 + 35999.05029 * T - 0.0001537 * T * T;
			double C = (1.914602 - 0.004817 * T - 0.000014 * T * T) * sin(M)
				+ (0.019993 - 0.000101 * T) * sin(2 * M) + 0.000289 * sin(3 * M);
			double omega = 125.04 - 1934.136 * T;
			// 光行差だけを補正した視黄経(章動は lambda2 で加える)
			double lambda = Ls + C - 0.00569;

			// 章動と黄道傾斜角
			double Lm = 218.3165 + 481267.8813 * T;
			double dPsi = (-17.20 * sin(omega) - 1.32 * sin(2 * Ls) - 0.23 * sin(2 * Lm) + 0.21 * sin(2 * omega)) / 3600.0;
			double dEps = (9.20 * cos(omega) + 0.57 * cos(2 * Ls) + 0.10 * cos(2 * Lm) - 0.09 * cos(2 * omega)) / 3600.0;
			double eps = 23.0 + 26.0 / 60.0 + (21.448 - 46.8150 * T) / 3600.0 + dEps;
			double lambda2 = lambda + dPsi;

			// atan returns values from -90 to 90, which is enough for the two terms of P, while
			// eta uses Atan2 to keep the full circle.
			double x = atan(-cos(lambda2) * tan(eps));
			double y = atan(-cos(lambda - K) * tan(I));
			P = x + y;
			B0 = asin(sin(lambda - K) * sin(I));
			double eta = Math.Atan2(-sin(lambda - K) * cos(I), -cos(lambda - K)) * 180.0 / Math.PI;
			// C# % keeps the sign of the dividend, so the value is shifted by 360 and reduced
			// again; for example, -725 becomes -5 and then 355.
			L0 = ((eta - theta) % 360.0 + 360.0) % 360.0;
		}

		private static double sin(double d) { return Math.Sin(d * Math.PI / 180.0); }
		private static double cos(double d) { return Math.Cos(d * Math.PI / 180.0); }
		private static double tan(double d) { return Math.Tan(d * Math.PI / 180.0); }
		private static double atan(double v) { return Math.Atan(v) * 180.0 / Math.PI; }
		private static double asin(double v) { return Math.Asin(v) * 180.0 / Math.PI; }
	}
}
