/*
 * Drives Bitmap and Color operations through a script kernel, then reopens the saved PNG and JPEG
 * files with System.Drawing to check their sizes and pixels. Each test builds its own ScriptHost,
 * so no script variables carry over between tests. A file is read back only after RunAll has run
 * every command, including the save. Two tests call ColorBuffer and EXIFData directly instead of
 * going through a script.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class ImageTests
	{
		/// <summary>
		/// Disposes the Bitmap before returning, so the file is not held open when a later step
		/// rewrites it.
		/// </summary>
		private static Color pixel(string file, int x, int y)
		{
			using (Bitmap b = new Bitmap(file))
			{
				return b.GetPixel(x, y);
			}
		}

		/// <summary>
		/// Compares the three channels as one array, so a failure shows all of them at once; alpha
		/// is not checked.
		/// </summary>
		private static void assertRgb(int r, int g, int b, Color c)
		{
			Assert.Equal(new[] { r, g, b }, new[] { (int)c.R, (int)c.G, (int)c.B });
		}

		[Fact]
		public void ScriptDrawsTransformsAndSavesAnImage()
		{
			// TempFile only makes up a random path. The script's save creates the file.
			string png = ScriptHost.TempFile(".png");
			string jpg = ScriptHost.TempFile(".jpg");
			ScriptHost host = new ScriptHost();
			// RunAll keeps only the lines that printed or failed, so any error would add an entry
			// and break this equality. The saved size of 60x120 is the 120x60 image left by the
			// resizes, with its sides swapped by rotateImage(1).
			Assert.Equal(new[] { "60", "300" }, host.RunAll(
				"img : Bitmap",
				"mark : Bitmap",
				"img := Bitmap(200, 100)",
				"img.fillColor(Color(0, 0, 100))",
				"img.penColor(Color(255, 255, 255))",
				"img.drawString(150, 70, \"Sun\")",
				"img.resize(100, 50)",
				"img.resizeWidth(120)",
				"img.resizeHeight(60)",
				"mark := Bitmap(10, 10)",
				"mark.fillColor(Color(200, 0, 0))",
				"img.blockCopy(mark, 0, 0, 0, 0, 10, 10)",
				"img.flipImage(0)",
				"img.rotateImage(1)",
				"img := img + 20",
				"img := img + mark",
				"img.setResolution(300)",
				"print(img.width())",
				"print(img.getResolution())",
				"img.save(\"" + png + "\", 0)",
				"img.save(\"" + jpg + "\", 90)"));
			using (Bitmap saved = new Bitmap(png))
			{
				Assert.Equal(new Size(60, 120), saved.Size);
				// background: red 100 + 20, and + the mark's 0,0,200 where the mark overlaps (x<10, y<10)
				assertRgb(120, 20, 20, saved.GetPixel(30, 60));
				// The expected values show the first argument of Color landing in blue and the
				// third in red: Color(0, 0, 100) reads back with red 120 after adding 20.
				assertRgb(120, 20, 220, saved.GetPixel(5, 5));
				// These are corners outside both copies of the mark, so they keep the plain
				// background.
				assertRgb(120, 20, 20, saved.GetPixel(59, 0));
				assertRgb(120, 20, 20, saved.GetPixel(0, 119));
				// the mark copied to the top left went to the top right by the flip, then to the bottom right by the turn
				assertRgb(20, 20, 220, saved.GetPixel(55, 115));
			}
			using (Bitmap saved = new Bitmap(jpg))
			{
				Assert.Equal(new Size(60, 120), saved.Size);
				// JPEG is lossy, so only ranges around 120 and 20 are checked.
				Color c = saved.GetPixel(30, 60);
				Assert.InRange(c.R, 110, 130);
				Assert.InRange(c.B, 10, 30);
			}
		}

		[Fact]
		public void RotatedCopyAndFontFollowTheirArguments()
		{
			// This test checks two things: that rotateCopyImage turns a copy around a centre, and
			// that drawStringFont changes the size of the text drawn after it.
			string rotated = ScriptHost.TempFile(".png");
			string text = ScriptHost.TempFile(".png");
			new ScriptHost().RunAll(
				"src : Bitmap", "mark : Bitmap", "dst : Bitmap", "t : Bitmap",
				"src := Bitmap(100, 100)", "mark := Bitmap(6, 6)", "mark.fillColor(Color(0, 0, 255))",
				"src.blockCopy(mark, 0, 0, 67, 47, 6, 6)",
				"dst := Bitmap(100, 100)",
				"dst.rotateCopyImage(src, 50, 50, 10, 100)",
				"dst.save(\"" + rotated + "\", 0)",
				"t := Bitmap(120, 60)",
				"t.drawString(0, 0, \"Sun\")",
				"t.drawStringFont(\"DejaVu Sans\", 30)",
				"t.drawString(60, 0, \"Sun\")",
				"t.save(\"" + text + "\", 0)");
			// the mark 20 pixels right of (50, 50), turned by 100 - 10 degrees, stands 20 pixels below it
			assertRgb(255, 0, 0, pixel(rotated, 50, 70));
			// The spot where the mark stood before the turn stays black in dst.
			assertRgb(0, 0, 0, pixel(rotated, 70, 50));
			// Counts pixels with red above 128. The left 60 columns hold the text drawn before
			// drawStringFont, and the right 60 hold the text drawn after it.
			int small = 0, large = 0;
			using (Bitmap b = new Bitmap(text))
			{
				for (int x = 0; x < 60; x++)
				{
					for (int y = 0; y < 60; y++)
					{
						if (b.GetPixel(x, y).R > 128) small++;
						if (b.GetPixel(x + 60, y).R > 128) large++;
					}
				}
			}
			// The later text must have lit more than twice as many pixels, and the earlier text at
			// least one.
			Assert.True(small > 0 && large > 2 * small);
		}

		[Fact]
		public void SavingNeedsANameAndAKnownExtension()
		{
			ScriptHost host = new ScriptHost();
			host.RunAll("img : Bitmap", "img := Bitmap(8, 8)");
			// Each failing save returns its kernel error text through resultString rather than
			// throwing.
			Assert.Contains("保存ファイル名が指定されていません。", host.Run("img.save(\"\", 0)"));
			Assert.Contains("保存ファイル名の拡張子が正しくありません。", host.Run("img.save(\"x.abc\", 0)"));
			// a saved image leaves nothing on the stack: forty saves in one run
			string file = ScriptHost.TempFile(".png");
			// Only "40" is expected, so an error from any of the forty saves would add a line and
			// fail the test.
			Assert.Equal(new[] { "40" }, host.RunAll("n : Integer", "while n < 40 do img.save(\"" + file + "\", 0); n := n + 1 end", "print(n)"));
		}

		[Fact]
		public void JpegQualityIsHandedToTheEncoder()
		{
			// This uses ColorBuffer directly, without a script. savePic returns 0 on success.
			ColorBuffer cb = new ColorBuffer(64, 64);
			cb.drawString(2, 20, "quality");
			string low = ScriptHost.TempFile(".jpeg");
			string high = ScriptHost.TempFile(".jpeg");
			Assert.Equal(0, cb.savePic(low, 10));
			Assert.Equal(0, cb.savePic(high, 95));
			// A smaller file at quality 10 than at 95 shows that the number reached the JPEG
			// encoder.
			Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
		}

		[Fact]
		public void ChannelArithmeticClampsToTheByteRange()
		{
			ScriptHost host = new ScriptHost();
			string file = ScriptHost.TempFile(".png");
			string file2 = ScriptHost.TempFile(".png");
			string file3 = ScriptHost.TempFile(".png");
			host.RunAll(
				"a : Bitmap", "b : Bitmap",
				"a := Bitmap(4, 4)", "a.fillColor(Color(50, 150, 250))",
				"b := Bitmap(2, 2)", "b.fillColor(Color(100, 100, 100))",
				"a := a + 10",
				"a := a - b",
				"a.save(\"" + file + "\", 0)",
				"a := 200 - a",
				"a.save(\"" + file2 + "\", 0)",
				"k : Color", "k.new(300, 100, -5)", "a.fillColor(k)",
				"a.save(\"" + file3 + "\", 0)");
			// Traced values: the fill stores 250 in red, so adding 10 clamps red at 255.
			// Subtracting b changes only its 2x2 overlap, where blue 60 - 100 clamps to 0 at
			// (0,0). Then 200 - a gives 200 - 255 = 0 at (3,3), and 200 - 155 = 45 at (0,0).
			assertRgb(255, 160, 60, pixel(file, 3, 3));
			assertRgb(155, 60, 0, pixel(file, 0, 0));
			assertRgb(0, 40, 140, pixel(file2, 3, 3));
			assertRgb(45, 140, 200, pixel(file2, 0, 0));
			// k.new(300, 100, -5) clamps while it builds the colour: its third argument, -5,
			// becomes red 0, and its first, 300, becomes blue 255.
			assertRgb(0, 100, 255, pixel(file3, 0, 0));
		}

		[Fact]
		public void LoadReadsTheExifOfAJpeg()
		{
			ScriptHost host = new ScriptHost();
			// The sample JPEG is expected in a data folder next to the test binaries.
			string jpeg = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "exif.jpg");
			host.RunAll("p : Bitmap", "p.load(\"" + jpeg + "\")");
			// exifDateTime gives the same moment as the separate parts, with slashes between the
			// date fields.
			Assert.Equal(new[] { "2012-11-04 09:30:15", "TESTCAM", "200", "1/250", "2012/11/04 09:30:15", "16" }, host.RunAll(
				"print(p.exifYear() + \"-\" + p.exifMonth() + \"-\" + p.exifDay() + \" \" + p.exifHour() + \":\" + p.exifMinute() + \":\" + p.exifSecond())",
				"print(p.exifModel())",
				"print(p.exifISO())",
				"print(p.exifExposureTime())",
				"print(p.exifDateTime())",
				"print(p.width())"));
		}

		[Fact]
		public void ExifIsReadAnewForEachImage()
		{
			EXIFData exif = new EXIFData();
			using (Bitmap b = new Bitmap(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "exif.jpg")))
			{
				exif.GetData(b);
				// 33434 is the EXIF ExposureTime tag. Its value is a rational: two little-endian
				// 32-bit numbers, numerator first, then denominator.
				PropertyItem time = b.GetPropertyItem(33434);
				time.Value = new byte[] { 8, 0, 0, 0, 10, 0, 0, 0 };
				b.SetPropertyItem(time);
				exif.GetData(b);
				// 8/10 = 0.8 s is shown as the reciprocal, 1/1.25.
				Assert.Equal("1/1.25", exif.ExifExposureTime);
				time.Value = new byte[] { 15, 0, 0, 0, 10, 0, 0, 0 };
				b.SetPropertyItem(time);
				exif.GetData(b);
				// 15/10 = 1.5 s is at least a second, so it is shown as a plain decimal.
				Assert.Equal("1.5", exif.ExifExposureTime);
			}
			using (Bitmap plain = new Bitmap(4, 4))
			{
				exif.GetData(plain);
			}
			// A Bitmap with no properties resets every field, so nothing from the earlier JPEG
			// remains.
			Assert.Equal("0000", exif.ExifDateYear);
			Assert.Equal(System.DateTime.MinValue, exif.ExifDateTime);
		}

		[Fact]
		public void ClipboardWithoutAnImageKeepsTheBuffer()
		{
			ScriptHost host = new ScriptHost();
			// Only "10" is expected, so neither clipboard call returned an error, and the buffer
			// is still 10 wide afterwards.
			Assert.Equal(new[] { "10" }, host.RunAll(
				"img : Bitmap", "img := Bitmap(10, 10)", "img.setClipboard()", "img.getClipboardBitmap()", "print(img.width())"));
		}

		[Fact]
		public void UntypedVariableTakesAMonoBitmap()
		{
			ScriptHost host = new ScriptHost();
			// Without a declared type, new(4, 3) gives the variable a monochrome buffer, which
			// prints by its type name.
			Assert.Equal(new[] { "{MonochroColorBuffer}" }, host.RunAll("m : Unknown", "m.new(4, 3)", "print(m)"));
		}
	}
}
