/*
 * Edits bitmap pixels in place through a locked memory buffer, makes resized copies of images with
 * high-quality GDI+ settings, and declares the user32 DestroyIcon call for releasing icon handles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Garvanex.Infrastructure.Utililities
{
	public static class BitmapTools
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern Boolean DestroyIcon(IntPtr handle);

		public static void ProcessPixels(Bitmap image, Func<Color, Color> updateDelegate)
		{
			// The whole image is locked read-write in its own pixel format; the changes reach the
			// bitmap only when UnlockBits runs at the end.
			BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
				ImageLockMode.ReadWrite,
				image.PixelFormat);

			// Bits per pixel are rounded up to whole bytes: 32 bpp gives 4, 24 bpp gives 3. Each
			// pixel is read as blue, green, red, then alpha, which is GDI+'s memory order for
			// these formats.
			var bytesPerPixel = (Image.GetPixelFormatSize(image.PixelFormat) + 7) / 8;
			var heightInPixels = bitmapData.Height;
			var widthInBytes = bitmapData.Width * bytesPerPixel;

			for (var y = 0; y < heightInPixels; y++)
			{
				// Rows are addressed by Stride, not by width, because rows can be padded: a
				// 3-pixel 24 bpp row uses 9 bytes but has a stride of 12.
				var currentLine = y * bitmapData.Stride;
				for (var x = 0; x < widthInBytes; x = x + bytesPerPixel)
				{
					var oldBlue = Marshal.ReadByte(bitmapData.Scan0, currentLine + x);
					var oldGreen = Marshal.ReadByte(bitmapData.Scan0, currentLine + x + 1);
					var oldRed = Marshal.ReadByte(bitmapData.Scan0, currentLine + x + 2);
					// Pixels with 3 bytes have no alpha, so the delegate sees them as opaque, and
					// the alpha it returns is not written back.
					var oldAlpha = bytesPerPixel == 4 ? Marshal.ReadByte(bitmapData.Scan0, currentLine + x + 3) : (byte)255;

					var newColor = updateDelegate.Invoke(Color.FromArgb(oldAlpha, oldRed, oldGreen, oldBlue));

					Marshal.WriteByte(bitmapData.Scan0, currentLine + x, newColor.B);
					Marshal.WriteByte(bitmapData.Scan0, currentLine + x + 1, newColor.G);
					Marshal.WriteByte(bitmapData.Scan0, currentLine + x + 2, newColor.R);
					if (bytesPerPixel == 4)
						Marshal.WriteByte(bitmapData.Scan0, currentLine + x + 3, newColor.A);
				}
			}
			image.UnlockBits(bitmapData);
		}

		///<summary>
		///Resize the image to the specified width and height.
		///</summary>
		///<param name="image">The image to resize.</param>
		///<param name="width">The width to resize to.</param>
		///<param name="height">The height to resize to.</param>
		///<returns>The resized image.</returns>
		public static Bitmap ResizeImage(this Image image, int width, int height)
		{
			// The new Bitmap uses the default 32 bpp ARGB format, whatever the source format is.
			Rectangle destRect = new Rectangle(0, 0, width, height);
			Bitmap destImage = new Bitmap(width, height);

			// Copying the DPI keeps the physical size metadata; zero resolutions are skipped.
			if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
				destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (var graphics = Graphics.FromImage(destImage))
			{
				// SourceCopy replaces destination pixels, alpha included, instead of blending onto
				// the blank canvas.
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using (var wrapMode = new ImageAttributes())
				{
					// Mirroring at the edges makes bicubic sampling past the border reuse edge
					// pixels, so no faded fringe appears around the result.
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
				}
			}

			// The caller owns and must dispose the returned bitmap.
			return destImage;
		}
	}
}
