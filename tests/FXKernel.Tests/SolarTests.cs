/*
 * Checks the solar tools that scripts reach through Double and Bitmap. These are the P, B0 and L0
 * angles for a date, centerScan, and the overlays, histogram, seeing graph and projection that use
 * the centre and radius it finds. Every disk test starts from a synthetic grey disk written to a
 * temporary PNG, which loadSun loads and scans. The overlays and projection need centerScan to
 * have run first. Colours in the pixel checks follow the kernel's channel order: a script Color(0,
 * 0, 255) reads back as red.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class SolarTests
	{
		// A grey disk on black, centre (99.5, 99.5) radius 60; blur > 0 softens its limb over that many pixels.
		private static string diskFile(int blur)
		{
			string file = ScriptHost.TempFile(".png");
			using (Bitmap b = new Bitmap(200, 200))
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.Black);
				for (int i = blur; i >= 0; i--)
				{
					// For blur 10, the loop draws eleven ellipses from the largest inward, with v
					// running from 200*1/11 = 18 up to 200. The limb fades outward. With blur 0, a
					// single ellipse of grey 200 is drawn.
					int v = 200 * (blur - i + 1) / (blur + 1);
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(v, v, v))) g.FillEllipse(brush, 40 - i, 40 - i, 120 + 2 * i, 120 + 2 * i);
				}
				b.Save(file, ImageFormat.Png);
			}
			return file;
		}

		private static ScriptHost loadSun(string file)
		{
			ScriptHost host = new ScriptHost();
			// Every caller gets a Bitmap that centerScan has already measured, so the centre and
			// radius are set before any overlay.
			host.RunAll("sun : Bitmap", "sun.load(\"" + file + "\")", "sun.centerScan(100)");
			return host;
		}

		private static Color pixel(string file, int x, int y)
		{
			using (Bitmap b = new Bitmap(file))
			{
				return b.GetPixel(x, y);
			}
		}

		[Fact]
		public void ScriptComputesPB0L0ForADate()
		{
			ScriptHost host = new ScriptHost();
			// The expected ranges allow for rounding in the printed doubles.
			List<string> printed = host.RunAll("m : Double", "m := 48908.0", "print(m.calcP(0))", "print(m.calcB0(0))", "print(m.calcL0(0))");
			Assert.InRange(double.Parse(printed[0]), 26.25, 26.29);
			Assert.InRange(double.Parse(printed[1]), 5.97, 6.01);
			Assert.InRange(double.Parse(printed[2]), 238.61, 238.65);
		}

		[Fact]
		public void TimeZoneHoursShiftTheMoment()
		{
			PB0L0Calc utc = new PB0L0Calc(48908.0, 0);
			PB0L0Calc jst = new PB0L0Calc(48908.0 + 9 / 24.0, 9);
			// Moving the input 9/24 day later with zone 9 gives the same L0 to six places, so the
			// zone hours are taken off the moment.
			Assert.Equal(utc.L0, jst.L0, 6);
			// The same number read as zone 9 gives a different moment, so L0 differs even at one
			// decimal place.
			Assert.NotEqual(utc.L0, new PB0L0Calc(48908.0, 9).L0, 1);
		}

		[Fact]
		public void CenterScanFindsTheDiskOrReportsNone()
		{
			ScriptHost host = new ScriptHost();
			// On the plain disk, centerScan finds centre 99,99 and radius 60. On an all-black
			// image it reports False.
			Assert.Equal(new[] { "True", "99 99 60", "False" }, host.RunAll(
				"sun : Bitmap", "sun.load(\"" + diskFile(0) + "\")",
				"print(sun.centerScan(100))",
				"print(sun.centerX().toString(\"\") + \" \" + sun.centerY().toString(\"\") + \" \" + sun.radius().toString(\"\"))",
				"dark : Bitmap", "dark := Bitmap(50, 50)",
				"print(dark.centerScan(100))"));
		}

		[Fact]
		public void OverlaysDrawOnTheComputedPoints()
		{
			ScriptHost host = loadSun(diskFile(0));
			string file = ScriptHost.TempFile(".png");
			host.RunAll(
				"sun.drawSphereMesh(-90, 90, 30, 30, Color(0, 0, 255), Color(0, 255, 0))",
				"sun.drawEWLine(0, Color(255, 255, 255))",
				"sun.drawEquator(-90, 90, 0, 10, Color(255, 0, 255))",
				"sun.penColor(Color(0, 255, 255))",
				"sun.drawScaleLongitude(-60, 60, 0, 30, 6)",
				"sun.drawScaleLatitude(0, 0, 60, 30, 6)",
				"sun.drawEWSign(0, 4, -6, 12)",
				"sun.drawNSSign(0, -4, -16, 12)",
				"sun.save(\"" + file + "\", 0)");
			using (Bitmap b = new Bitmap(file))
			{
				// Traced points: the limb is 99 - 60 = 39 above the centre. The equator at 40
				// degrees is 99 + 60 × sin 40° ≈ 138. The 30-degree marks fall at 99 + 30 = 129
				// across, and at 99 - 30 = 69 up.
				Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), b.GetPixel(99, 120).ToArgb());   // central meridian
				Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), b.GetPixel(99, 39).ToArgb());    // limb
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(115, 99).ToArgb());                   // east-west line
				Assert.Equal(Color.FromArgb(255, 0, 255).ToArgb(), b.GetPixel(138, 99).ToArgb()); // equator at 40 degrees
				Assert.Equal(Color.Yellow.ToArgb(), b.GetPixel(129, 97).ToArgb());                 // longitude mark at 30 degrees
				Assert.Equal(Color.Yellow.ToArgb(), b.GetPixel(97, 69).ToArgb());                  // latitude mark at 30 degrees
				// Looks for yellow sign pixels in a strip on each side of the centre, x 40 to 79
				// and x 160 to 199, with y from 85 to 109.
				int east = 0, west = 0;
				for (int x = 0; x < 40; x++)
				{
					for (int y = 85; y < 110; y++)
					{
						if (b.GetPixel(x + 40, y).ToArgb() == Color.Yellow.ToArgb()) east++;
						if (b.GetPixel(x + 160, y).ToArgb() == Color.Yellow.ToArgb()) west++;
					}
				}
				Assert.True(east > 0 && west > 0);
			}
		}

		[Fact]
		public void HistogramAndSeeingGraphMeasureTheDisk()
		{
			ScriptHost host = loadSun(diskFile(0));
			string file = ScriptHost.TempFile(".png");
			List<string> sharp = host.RunAll(
				"hist : Bitmap", "hist := Bitmap(300, 120)",
				"hist.createHistgram(sun, 10, 110)", "hist.createHistgram(sun, 10.0, 110)", "hist.save(\"" + file + "\", 0)",
				"graph : Bitmap", "graph := Bitmap(100, 100)",
				"graph.createSeeingGraph(sun, 100, 100, 60)",
				"print(graph.seeingLevel())", "print(graph.equalityLevel())");
			// The disk has only the levels 0 and 200. The expected white columns are those levels
			// shifted by 10, with black at the unused 110.
			Assert.Equal(Color.White.ToArgb(), pixel(file, 10, 105).ToArgb());
			Assert.Equal(Color.White.ToArgb(), pixel(file, 210, 105).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), pixel(file, 110, 105).ToArgb());
			// A sharp, even disk gives an equality level close to 1.
			Assert.InRange(double.Parse(sharp[1]), 0.95, 1.0);

			ScriptHost blurred = loadSun(diskFile(10));
			List<string> soft = blurred.RunAll("graph : Bitmap", "graph := Bitmap(100, 100)",
				"graph.createSeeingGraph(sun, 100, 100, 60)", "print(graph.seeingLevel())");
			// The 10-pixel soft limb must lower the seeing level.
			Assert.True(double.Parse(sharp[0]) > double.Parse(soft[0]));
		}

		[Fact]
		public void ProjectionMapsTheDiskCentreToTheMapCentre()
		{
			ScriptHost host = loadSun(diskFile(0));
			string file = ScriptHost.TempFile(".png");
			string back = ScriptHost.TempFile(".png");
			host.RunAll(
				"map : Bitmap", "map := Bitmap(360, 180)",
				"map.ECProjection(sun, -90, 90, -90, 90)",
				"map.save(\"" + file + "\", 0)",
				"map.ECProjectionMesh(30, Color(0, 0, 255), Color(0, 255, 0), Color(255, 0, 0))",
				"map.save(\"" + back + "\", 0)");
			// The disk centre maps to the map centre. Both points lie on the visible face, so they
			// keep the disk's grey of 200.
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), pixel(file, 180, 90).ToArgb());
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), pixel(file, 300, 40).ToArgb());
			// The expected pixels show the mesh colours landing in reverse order, from the third
			// argument down to the first.
			Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), pixel(back, 20, 90).ToArgb());
			Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), pixel(back, 180, 20).ToArgb());
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), pixel(back, 60, 20).ToArgb());
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), pixel(back, 100, 120).ToArgb());

			host.RunAll("far : Bitmap", "far := Bitmap(360, 180)", "far.ECProjection(sun, 90, 270, -90, 90)", "far.save(\"" + file + "\", 0)");
			// Longitudes 90 to 270 are on the far side, so the centre of that map stays black.
			Assert.Equal(Color.Black.ToArgb(), pixel(file, 180, 90).ToArgb());
			// The two results are joined, so the message about the unassigned Bitmap may come from
			// either run.
			Assert.Contains("bitmapオブジェクトが割り当てられていません。", host.Run("none : Bitmap") + host.Run("none.ECProjection(sun, -90, 90, -90, 90)"));
		}
	}
}
