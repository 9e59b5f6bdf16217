/*
 * Wraps a System.Drawing Bitmap as the script's image value and gives it pixel arithmetic,
 * drawing, resampling, saving, clipboard transfer and solar-disk tools. Pixel-wise operations read
 * the whole image into a 32bpp ARGB int array with getPixels, change it, and write it back with
 * setPixels. The disk tools share state: CenterScan sets centerX, centerY and radius, which
 * diskPoint and the mesh, scale, sign and projection methods read.
 * EquidistantCylindricalProjection stores the map range that EquidistantCylindricalProjectionMesh
 * later uses, so the projection comes first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FXKernel
{
	/// <summary>
	/// スクリプトの Bitmap 型。System.Drawing.Bitmap の画素を扱う。
	/// </summary>
	public class ColorBuffer
	{
		/// <summary>
		/// Null after the parameterless constructor or Dispose; methods that read or draw pixels
		/// expect it to be set.
		/// </summary>
		public Bitmap bmp;
		public string PictureName;
		public EXIFData Exif;
		public string FontName;
		public int FontSize;
		public Color PenColor;

		// 日面の中心と半径(画素)
		public int centerX;
		public int centerY;
		public int radius;
		/// <summary>
		/// Set only by createSeeingGraph; the copy constructor does not carry these two over.
		/// </summary>
		public double SeeingLevel;
		public double EqualityLevel;

		// 正距円筒図法の地図の範囲(度)
		private double mapL1, mapL2, mapB1, mapB2;

		/// <summary>
		/// Leaves bmp null; the other constructors or getFromClipboard supply the image.
		/// </summary>
		public ColorBuffer()
		{
			PictureName = "";
			Exif = new EXIFData();
			FontName = "Arial";
			FontSize = 12;
			PenColor = Color.White;
		}

		public ColorBuffer(string file) : this()
		{
			// EXIF is read from the loaded bitmap first; the buffer then keeps a copy and disposes
			// the loaded one, which releases the file GDI+ holds open while a Bitmap made from a
			// path lives.
			using (Bitmap loaded = new Bitmap(file))
			{
				Exif.GetData(loaded);
				bmp = copyOf(loaded);
			}
			PictureName = file;
		}

		public ColorBuffer(ColorBuffer cb) : this()
		{
			if (cb.bmp != null) bmp = copyOf(cb.bmp);
			PictureName = cb.PictureName;
			Exif = cb.Exif;
			FontName = cb.FontName;
			FontSize = cb.FontSize;
			PenColor = cb.PenColor;
			centerX = cb.centerX;
			centerY = cb.centerY;
			radius = cb.radius;
			mapL1 = cb.mapL1;
			mapL2 = cb.mapL2;
			mapB1 = cb.mapB1;
			mapB2 = cb.mapB2;
		}

		public ColorBuffer(int w, int h) : this()
		{
			bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
			// A fresh 32bpp ARGB bitmap starts transparent, so it is cleared to opaque black.
			fill(Color.Black);
		}

		public void Dispose()
		{
			// Calling it again does nothing, because bmp is then null.
			if (bmp != null) bmp.Dispose();
			bmp = null;
		}

		// 解像度も写した複製
		private static Bitmap copyOf(Bitmap b)
		{
			Bitmap copy = new Bitmap(b);
			// The copy gets the source's DPI explicitly; a zero resolution is left at the copy's
			// default.
			if (b.HorizontalResolution > 0) copy.SetResolution(b.HorizontalResolution, b.VerticalResolution);
			return copy;
		}

		#region 画素の読み書き
		private static int[] getPixels(Bitmap b)
		{
			// Each int is one pixel as 0xAARRGGBB; at 4 bytes per pixel the stride is Width*4, so
			// one Marshal.Copy reads all rows and pixel (x, y) sits at index y*Width+x.
			BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] px = new int[b.Width * b.Height];
			Marshal.Copy(data.Scan0, px, 0, px.Length);
			b.UnlockBits(data);
			return px;
		}

		private void setPixels(int[] px)
		{
			// px must hold exactly Width*Height ints for the current bmp, which is why resize
			// swaps in the new bitmap before calling this.
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(px, 0, data.Scan0, px.Length);
			bmp.UnlockBits(data);
		}

		private static int clamp(int v)
		{
			if (v < 0) return 0;
			if (v > 255) return 255;
			return v;
		}

		private static int brightness(int argb)
		{
			// Unweighted mean of R, G and B in 0..255 with alpha ignored; pure red (255, 0, 0)
			// gives 85.
			return (((argb >> 16) & 255) + ((argb >> 8) & 255) + (argb & 255)) / 3;
		}

		// 各画素の R,G,B に a*値+b を施す。other があれば同じ位置の画素値を加える(sign倍)
		private void mapChannels(int a, int b, Bitmap other, int sign)
		{
			int[] px = getPixels(bmp);
			int[] opx = other == null ? null : getPixels(other);
			int w = bmp.Width;
			int h = bmp.Height;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int p = px[y * w + x];
					int q = 0;
					if (opx != null)
					{
						// Pixels outside other's area are skipped and keep their value, so images
						// of different sizes can be combined.
						if (x >= other.Width || y >= other.Height) continue;
						q = opx[y * other.Width + x];
					}
					// Each channel becomes a*v + b + sign*o, clamped: SubFromInteger(200) turns 50
					// into 150, and 230 into -30, clamped to 0.
					int r = clamp(a * ((p >> 16) & 255) + b + sign * ((q >> 16) & 255));
					int g = clamp(a * ((p >> 8) & 255) + b + sign * ((q >> 8) & 255));
					int bl = clamp(a * (p & 255) + b + sign * (q & 255));
					// Alpha comes from this image unchanged.
					px[y * w + x] = (int)(p & 0xFF000000) | (r << 16) | (g << 8) | bl;
				}
			}
			setPixels(px);
		}
		#endregion

		#region 画像の演算
		public void AddInteger(int n)
		{
			// v + n per channel, clamped to 0..255; a negative n darkens.
			mapChannels(1, n, null, 0);
		}

		public void SubFromInteger(int n)
		{
			// n − v per channel, so n = 255 gives the negative image.
			mapChannels(-1, n, null, 0);
		}

		public void AddImage(Bitmap b)
		{
			mapChannels(1, 0, b, 1);
		}

		public void SubImage(Bitmap b)
		{
			mapChannels(1, 0, b, -1);
		}
		#endregion

		#region 描画と変形
		public void fill(Color c)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(c);
			}
		}

		public void drawString(int x, int y, string text)
		{
			drawText(text, x, y, FontSize);
		}

		private void drawText(string text, float x, float y, int size)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontName, size))
			using (SolidBrush brush = new SolidBrush(PenColor))
			{
				g.DrawString(text, font, brush, x, y);
			}
		}

		// 双一次補間で w×h に拡大縮小する
		public void resize(int w, int h)
		{
			int[] src = getPixels(bmp);
			int sw = bmp.Width;
			int sh = bmp.Height;
			int[] px = new int[w * h];
			for (int y = 0; y < h; y++)
			{
				// Maps the centre of destination row y onto source coordinates, clamped to the
				// image; with sh = 4 and h = 2, row 0 lands at 0.5, halfway between source rows 0
				// and 1.
				double fy = Math.Max(0, Math.Min(sh - 1, (y + 0.5) * sh / h - 0.5));
				int y0 = (int)fy;
				int y1 = Math.Min(y0 + 1, sh - 1);
				for (int x = 0; x < w; x++)
				{
					double fx = Math.Max(0, Math.Min(sw - 1, (x + 0.5) * sw / w - 0.5));
					int x0 = (int)fx;
					int x1 = Math.Min(x0 + 1, sw - 1);
					int p = 0;
					// The four bytes (blue, green, red, alpha) are interpolated separately, first
					// along x on rows y0 and y1, then between them along y.
					for (int shift = 0; shift < 32; shift += 8)
					{
						double top = ((src[y0 * sw + x0] >> shift) & 255) * (x0 + 1 - fx) + ((src[y0 * sw + x1] >> shift) & 255) * (fx - x0);
						double bottom = ((src[y1 * sw + x0] >> shift) & 255) * (x0 + 1 - fx) + ((src[y1 * sw + x1] >> shift) & 255) * (fx - x0);
						p |= (int)Math.Round(top * (y0 + 1 - fy) + bottom * (fy - y0)) << shift;
					}
					px[y * w + x] = p;
				}
			}
			// The old bitmap is disposed and replaced before setPixels, which writes into bmp at
			// its new size; DPI is carried over.
			Bitmap resized = new Bitmap(w, h, PixelFormat.Format32bppArgb);
			if (bmp.HorizontalResolution > 0) resized.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
			bmp.Dispose();
			bmp = resized;
			setPixels(px);
		}

		public void resizeWidth(int w)
		{
			resize(w, bmp.Height);
		}

		public void resizeHeight(int h)
		{
			resize(bmp.Width, h);
		}

		public void blockCopy(Bitmap src, int x0, int y0, int x1, int y1, int w, int h)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			{
				// SourceCopy writes the source pixels, alpha included, instead of blending them;
				// equal-size rectangles mean no scaling.
				g.CompositingMode = CompositingMode.SourceCopy;
				g.DrawImage(src, new Rectangle(x1, y1, w, h), new Rectangle(x0, y0, w, h), GraphicsUnit.Pixel);
			}
		}

		// 0 なら左右反転、それ以外は上下反転
		public void FlipImage(int a)
		{
			int[] px = getPixels(bmp);
			int[] flipped = new int[px.Length];
			int w = bmp.Width;
			int h = bmp.Height;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					// a == 0 mirrors columns (with w = 4, x = 0 takes x = 3); any other value
					// mirrors rows.
					flipped[y * w + x] = a == 0 ? px[y * w + (w - 1 - x)] : px[(h - 1 - y) * w + x];
				}
			}
			setPixels(flipped);
		}

		// 引数は時計回りの 1/4 回転の数
		public void RotateImage(int a)
		{
			RotateFlipType[] turns = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone,
				RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone };
			// The double modulo maps any count, negatives too, to 0..3: a = -1 gives 3, a 270°
			// clockwise turn; odd counts swap Width and Height.
			bmp.RotateFlip(turns[((a % 4) + 4) % 4]);
		}

		// src を (x, y) を中心に ang2-ang1 度回して、この画像の同じ座標に描く
		public void RoteteCopyImage(Bitmap src, int x, int y, double ang1, double ang2)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				// Translate, rotate, translate back makes (x, y) the pivot; src is drawn unscaled
				// at the origin, and GDI+ turns positive angles clockwise on screen.
				g.TranslateTransform(x, y);
				g.RotateTransform((float)(ang2 - ang1));
				g.TranslateTransform(-x, -y);
				g.DrawImage(src, 0, 0, src.Width, src.Height);
			}
		}
		#endregion

		#region 保存と解像度
		public int savePic(string file, int quality)
		{
			// Returns 1 for a missing name, 2 for an unsupported extension, 0 once saved; the
			// extension is lower-cased, so .JPG matches.
			if (file == null || file == "") return 1;
			switch (Path.GetExtension(file).ToLower())
			{
				case ".jpg":
				case ".jpeg":
					ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), e => e.FormatID == ImageFormat.Jpeg.Guid);
					using (EncoderParameters ep = new EncoderParameters(1))
					{
						// quality is the JPEG encoder's quality value and is used only for JPEG
						// files.
						ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
						bmp.Save(file, jpeg, ep);
					}
					return 0;
				case ".png":
					bmp.Save(file, ImageFormat.Png);
					return 0;
				case ".bmp":
					bmp.Save(file, ImageFormat.Bmp);
					return 0;
				case ".gif":
					bmp.Save(file, ImageFormat.Gif);
					return 0;
				case ".tif":
				case ".tiff":
					bmp.Save(file, ImageFormat.Tiff);
					return 0;
				default:
					return 2;
			}
		}

		public void SetResolution(float r)
		{
			// Sets the same DPI on both axes.
			bmp.SetResolution(r, r);
		}

		public float GetResolutionH()
		{
			return bmp.HorizontalResolution;
		}
		#endregion

		#region クリップボード
		public void getFromClipboard()
		{
			// With no image on the clipboard nothing changes; otherwise the old bitmap is
			// disposed, replaced by a copy, and the clipboard image disposed. Clipboard access
			// needs an STA thread.
			Image img = Clipboard.GetImage();
			if (img == null) return;
			Dispose();
			bmp = new Bitmap(img);
			img.Dispose();
		}

		public void setToClipboard()
		{
			Clipboard.SetImage(bmp);
		}
		#endregion

		#region 日面
		// 閾値より明るい画素の範囲から日面の中心と半径を求める。見つかれば 0
		public int CenterScan(int threshold)
		{
			// Takes the bounding box of pixels brighter than threshold: minX=100, maxX=299,
			// minY=50, maxY=249 gives centre (199, 149) and radius (199+199+2)/4 = 100, the mean
			// of half the box width and height.
			int[] px = getPixels(bmp);
			int w = bmp.Width;
			int minX = w, maxX = -1, minY = bmp.Height, maxY = -1;
			for (int i = 0; i < px.Length; i++)
			{
				if (brightness(px[i]) <= threshold) continue;
				int x = i % w;
				int y = i / w;
				if (x < minX) minX = x;
				if (x > maxX) maxX = x;
				if (y < minY) minY = y;
				if (y > maxY) maxY = y;
			}
			// No pixel passed: returns 1 and leaves centre and radius unchanged.
			if (maxX < 0) return 1;
			centerX = (minX + maxX) / 2;
			centerY = (minY + maxY) / 2;
			radius = (maxX - minX + maxY - minY + 2) / 4;
			return 0;
		}

		// src の明るさのヒストグラムを (x0, y0) を左下の原点として描く
		public void createHistgram(Bitmap src, int x0, int y0)
		{
			int[] count = new int[256];
			foreach (int p in getPixels(src)) count[brightness(p)]++;
			// max starts at 1 so an empty count cannot divide by zero; the commonest brightness
			// gets a bar y0 pixels tall, and 500 of max 1000 with y0 = 200 gives 100.
			int max = 1;
			foreach (int c in count) if (c > max) max = c;
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(PenColor))
			{
				for (int v = 0; v < 256; v++)
				{
					// The long product keeps count*y0 from overflowing on large images.
					int h = (int)((long)count[v] * y0 / max);
					if (h > 0) g.DrawLine(pen, x0 + v, y0, x0 + v, y0 - h);
				}
			}
		}

		// src の日面(中心 x,y 半径 r)の周縁の明るさを全周で測り、その平均の断面を描く
		public void createSeeingGraph(ColorBuffer src, int x, int y, int r)
		{
			// d is a tenth of r but at least 4: r = 300 gives 61 samples from r−30 to r+30 along
			// each of 360 rays, one per degree.
			int d = Math.Max(4, r / 10);
			double[] profile = new double[2 * d + 1];
			double inMin = 255, inMax = 0;
			for (int a = 0; a < 360; a++)
			{
				double c = Math.Cos(a * Math.PI / 180);
				double s = Math.Sin(a * Math.PI / 180);
				for (int k = -d; k <= d; k++)
				{
					int px = (int)Math.Round(x + (r + k) * c);
					// Subtracting from y makes angles run counterclockwise with north up, since
					// image y grows downward.
					int py = (int)Math.Round(y - (r + k) * s);
					double v = 0;
					// Off-image samples count as 0; each adds a 360th of its value, so profile
					// ends as the mean over all rays.
					if (px >= 0 && py >= 0 && px < src.bmp.Width && py < src.bmp.Height) v = brightness(src.bmp.GetPixel(px, py).ToArgb());
					profile[k + d] += v / 360;
					// The innermost sample of each ray feeds EqualityLevel.
					if (k == -d)
					{
						inMin = Math.Min(inMin, v);
						inMax = Math.Max(inMax, v);
					}
				}
			}
			// 周縁での明るさの落ち方の最大値(1画素あたり)。大きいほどシーイングが良い
			SeeingLevel = 0;
			// Largest drop between neighbouring samples moving outward: profile 200, 180, 60, 10
			// gives drops 20, 120, 50 and SeeingLevel 120.
			for (int k = 1; k < profile.Length; k++) SeeingLevel = Math.Max(SeeingLevel, profile[k - 1] - profile[k]);
			// 周縁の内側の明るさの最小/最大。1 に近いほど一様
			EqualityLevel = inMax > 0 ? inMin / inMax : 0;
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(PenColor))
			{
				// sx spreads the samples over the full width; sy puts brightness 255 on the top
				// row.
				float sx = (float)(bmp.Width - 1) / (profile.Length - 1);
				float sy = (float)(bmp.Height - 1) / 255;
				for (int k = 1; k < profile.Length; k++)
				{
					g.DrawLine(pen, (k - 1) * sx, bmp.Height - 1 - (float)profile[k - 1] * sy, k * sx, bmp.Height - 1 - (float)profile[k] * sy);
				}
			}
		}

		// 正面(B0=0、北が上)から見た日面上の経度 L、緯度 B の点。裏側なら false
		private bool diskPoint(double L, double B, out PointF p)
		{
			double l = L * Math.PI / 180;
			double b = B * Math.PI / 180;
			// Orthographic view of a sphere: x = cx + R·cosB·sinL, y = cy − R·sinB with image y
			// downward.
			p = new PointF((float)(centerX + radius * Math.Cos(b) * Math.Sin(l)), (float)(centerY - radius * Math.Sin(b)));
			// The front hemisphere has cosB·cosL ≥ 0; the tolerance keeps limb points such as L =
			// 90, B = 0 visible despite rounding.
			return Math.Cos(b) * Math.Cos(l) >= -1e-9;
		}

		// 経度 L1..L2、緯度 B1..B2 の線を 1 度きざみの折れ線で描く(見える所だけ)
		private void drawDiskLine(Graphics g, Pen pen, double L1, double L2, double B1, double B2)
		{
			// One segment per degree of the larger span, truncated, so a span under one degree
			// draws nothing; a segment is drawn only when both ends are visible, so lines stop at
			// the limb.
			int n = (int)Math.Max(Math.Abs(L2 - L1), Math.Abs(B2 - B1));
			PointF p0, p1;
			bool v0 = diskPoint(L1, B1, out p0);
			for (int i = 1; i <= n; i++)
			{
				bool v1 = diskPoint(L1 + (L2 - L1) * i / n, B1 + (B2 - B1) * i / n, out p1);
				if (v0 && v1) g.DrawLine(pen, p0, p1);
				p0 = p1;
				v0 = v1;
			}
		}

		public void DrawSphareMesh(double L1, double L2, double Step1, double Step2, Color c1, Color c2)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(c1))
			using (Pen limb = new Pen(c2))
			{
				if (Step1 > 0)
				{
					for (double L = L1; L <= L2; L += Step1) drawDiskLine(g, pen, L, L, -90, 90);
				}
				if (Step2 > 0)
				{
					// Parallels every Step2 degrees with the poles excluded, limited to longitudes
					// L1..L2.
					for (double B = -90 + Step2; B < 90; B += Step2) drawDiskLine(g, pen, L1, L2, B, B);
				}
				// The limb circle is drawn last, over the grid.
				g.DrawEllipse(limb, centerX - radius, centerY - radius, 2 * radius, 2 * radius);
			}
		}

		public void DrawEquator(double L1, double L2, double B, double Step, Color c)
		{
			// Step must be positive, or the loop would never advance.
			if (Step <= 0) return;
			// Plots single pixels along latitude B, one per Step degrees of longitude, skipping
			// back-side and off-image points.
			for (double L = L1; L <= L2; L += Step)
			{
				PointF p;
				if (!diskPoint(L, B, out p)) continue;
				int x = (int)Math.Round(p.X);
				int y = (int)Math.Round(p.Y);
				if (x >= 0 && y >= 0 && x < bmp.Width && y < bmp.Height) bmp.SetPixel(x, y, c);
			}
		}

		// 緯線 B 上に経度 L1..L2 の Step 度ごとに、長さ w の南北向きの目盛りを描く
		public void DrawScaleLongitude(double L1, double L2, double B, double Step, int w)
		{
			if (Step <= 0) return;
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(PenColor))
			{
				for (double L = L1; L <= L2; L += Step)
				{
					PointF p;
					// Ticks are centred on the point; w / 2f keeps odd lengths centred.
					if (diskPoint(L, B, out p)) g.DrawLine(pen, p.X, p.Y - w / 2f, p.X, p.Y + w / 2f);
				}
			}
		}

		// 経線 L1 と L2 の上に、緯度 -B..B の Step 度ごとに長さ w の東西向きの目盛りを描く
		public void DrawScaleLatitude(double L1, double L2, double B, double Step, int w)
		{
			if (Step <= 0) return;
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(PenColor))
			{
				foreach (double L in new double[] { L1, L2 })
				{
					for (double b = -B; b <= B; b += Step)
					{
						PointF p;
						if (diskPoint(L, b, out p)) g.DrawLine(pen, p.X - w / 2f, p.Y, p.X + w / 2f, p.Y);
					}
				}
			}
		}

		// 日面の中心を通る東西線を反時計回りに L 度回して描く
		public void DrawEWLine(double L, Color c)
		{
			double a = L * Math.PI / 180;
			float dx = (float)(radius * Math.Cos(a));
			float dy = (float)(radius * Math.Sin(a));
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(c))
			{
				// Runs through the centre, 2*radius long; L = 90 gives dx = 0, dy = radius, a
				// vertical line.
				g.DrawLine(pen, centerX - dx, centerY + dy, centerX + dx, centerY - dy);
			}
		}

		// 東(左)と西(右)の周縁に E, W を書く。方向は反時計回りに L 度、位置は (s, t) ずらす
		public void DrawEWSign(double L, int s, int t, int fs)
		{
			double a = L * Math.PI / 180;
			float dx = (float)(radius * Math.Cos(a));
			float dy = (float)(radius * Math.Sin(a));
			// Positions are the texts' top-left corners at the ends of the line DrawEWLine draws
			// for the same L; s and t shift both labels.
			drawText("E", centerX - dx + s, centerY + dy + t, fs);
			drawText("W", centerX + dx + s, centerY - dy + t, fs);
		}

		// 北(上)と南(下)の周縁に N, S を書く。方向は反時計回りに B 度、位置は (s, t) ずらす
		public void DrawNSSign(double B, int s, int t, int fs)
		{
			double a = B * Math.PI / 180;
			// Sine and cosine swap against DrawEWSign, so B = 0 puts N straight above the centre
			// and B = 90 puts it on the left limb.
			float dx = (float)(radius * Math.Sin(a));
			float dy = (float)(radius * Math.Cos(a));
			drawText("N", centerX - dx + s, centerY - dy + t, fs);
			drawText("S", centerX + dx + s, centerY + dy + t, fs);
		}

		// この画像を src の日面の経度 L1..L2(横)、緯度 B2..B1(縦、北が上)の正距円筒図にする
		public void EquidistantCylindricalProjection(ColorBuffer src, double L1, double L2, double B1, double B2)
		{
			// The range is kept for EquidistantCylindricalProjectionMesh.
			mapL1 = L1;
			mapL2 = L2;
			mapB1 = B1;
			mapB2 = B2;
			int w = bmp.Width;
			int h = bmp.Height;
			int[] spx = getPixels(src.bmp);
			int[] px = new int[w * h];
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					PointF p;
					// Back-side and off-image points stay opaque black.
					px[j * w + i] = unchecked((int)0xFF000000);
					// Pixel centres map to longitudes L1 (left) to L2 and latitudes B2 (top) to
					// B1; with w = 360, L1 = -90, L2 = 90, column 0 is -89.75. src.diskPoint uses
					// src's centre and radius, as set by CenterScan.
					if (!src.diskPoint(L1 + (L2 - L1) * (i + 0.5) / w, B2 - (B2 - B1) * (j + 0.5) / h, out p)) continue;
					int x = (int)Math.Round(p.X);
					int y = (int)Math.Round(p.Y);
					// Nearest source pixel, without interpolation.
					if (x >= 0 && y >= 0 && x < src.bmp.Width && y < src.bmp.Height) px[j * w + i] = spx[y * src.bmp.Width + x];
				}
			}
			setPixels(px);
		}

		// 正距円筒図の step 度ごとの格子(c1)、赤道(c2)、中央子午線(c3)を描く
		public void EquidistantCylindricalProjectionMesh(double step, Color c1, Color c2, Color c3)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen p1 = new Pen(c1))
			using (Pen p2 = new Pen(c2))
			using (Pen p3 = new Pen(c3))
			{
				// Min and max accept the range in either order.
				double lo = Math.Min(mapL1, mapL2), hi = Math.Max(mapL1, mapL2);
				double bl = Math.Min(mapB1, mapB2), bh = Math.Max(mapB1, mapB2);
				if (step > 0)
				{
					// Lines start at the first multiple of step inside the range: lo = -85, step =
					// 10 gives -80.
					for (double L = Math.Ceiling(lo / step) * step; L <= hi; L += step) drawMapLine(g, p1, L, true);
					for (double B = Math.Ceiling(bl / step) * step; B <= bh; B += step) drawMapLine(g, p1, B, false);
				}
				// Equator and central meridian are drawn after the grid so they lie on top, and
				// only when 0 is inside the range.
				if (bl <= 0 && 0 <= bh) drawMapLine(g, p2, 0, false);
				if (lo <= 0 && 0 <= hi) drawMapLine(g, p3, 0, true);
			}
		}

		private void drawMapLine(Graphics g, Pen pen, double v, bool meridian)
		{
			if (meridian)
			{
				// Linear map from degrees to a column: mapL1 = -90, mapL2 = 90, width 360 puts v =
				// 0 at column 180; the clamp keeps v = mapL2 on the last column.
				int x = Math.Min(bmp.Width - 1, (int)((v - mapL1) / (mapL2 - mapL1) * bmp.Width));
				g.DrawLine(pen, x, 0, x, bmp.Height - 1);
			}
			else
			{
				// Rows count from mapB2 at the top, matching the projection.
				int y = Math.Min(bmp.Height - 1, (int)((mapB2 - v) / (mapB2 - mapB1) * bmp.Height));
				g.DrawLine(pen, 0, y, bmp.Width - 1, y);
			}
		}
		#endregion
	}
}
