/*
 * Checks colour arithmetic in the colour extensions and ColorTools, and pixel processing and
 * resizing in BitmapTools. Colours are compared as an "A,R,G,B" string, so a failure shows every
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class DrawingTests
{
	private static string Argb(Color c) => $"{c.A},{c.R},{c.G},{c.B}";

	[Fact]
	public void MixesAndFlattensColours()
	{
		// Halfway between 0 and 255 is 127.5, which comes out as 127 in each channel.
		Assert.Equal("255,127,127,127", Argb(Color.Black.Blend(Color.White, 0.5f)));
		// By default the colour is composited onto white: red at alpha 128 gives 255, 127, 127,
		// and the result is opaque.
		Assert.Equal("255,255,127,127", Argb(Color.FromArgb(128, 255, 0, 0).RemoveAlpha()));
		Assert.Equal("255,0,0,127", Argb(Color.FromArgb(128, 0, 0, 0).RemoveAlpha(Color.Blue)));
		// An opaque colour comes back unchanged whatever the background.
		Assert.Equal(Color.Red, Color.Red.RemoveAlpha(Color.Blue));
	}

	[Theory]
	[InlineData(-0.5f, "9,50,100,25")]
	[InlineData(0.5f, "9,177,227,152")]
	public void ChangeColorBrightnessDarkensOrLightens(float factor, string expected)
	{
		// Alpha 9 is kept. -0.5 halves each channel (200 to 100, 50 to 25). 0.5 moves each channel
		// halfway to 255 and drops the fraction (100 to 177.5 to 177, 50 to 152).
		Assert.Equal(expected, Argb(Color.FromArgb(9, 100, 200, 50).ChangeColorBrightness(factor)));
	}

	/// <summary>
	/// Hue is in degrees, and saturation and brightness run from 0 to 1. At full saturation,
	/// brightness 0.5 gives the pure hue and 0.75 goes halfway to white. Saturation 0 gives grey
	/// 0.2 * 255 = 51. Hue 360 wraps to red, and halves such as 127.5 round up to 128.
	/// </summary>
	[Theory]
	[InlineData(0f, 1f, 0.5f, "255,255,0,0")]
	[InlineData(30f, 1f, 0.5f, "255,255,128,0")]
	[InlineData(60f, 1f, 0.5f, "255,255,255,0")]
	[InlineData(120f, 1f, 0.5f, "255,0,255,0")]
	[InlineData(270f, 1f, 0.5f, "255,128,0,255")]
	[InlineData(330f, 1f, 0.5f, "255,255,0,128")]
	[InlineData(360f, 1f, 0.5f, "255,255,0,0")]
	[InlineData(0f, 1f, 0.75f, "255,255,128,128")]
	[InlineData(200f, 0f, 0.2f, "255,51,51,51")]
	public void FromAhsbConvertsHueSaturationBrightness(float hue, float saturation, float brightness, string expected)
	{
		Assert.Equal(expected, Argb(ColorTools.FromAhsb(255, hue, saturation, brightness)));
	}

	/// <summary>
	/// Alpha above 255, hue above 360, and saturation or brightness outside 0 to 1 are each
	/// refused.
	/// </summary>
	[Theory]
	[InlineData(256, 0f, 0f, 0f)]
	[InlineData(0, 361f, 0f, 0f)]
	[InlineData(0, 0f, -0.1f, 0f)]
	[InlineData(0, 0f, 0f, 1.1f)]
	public void FromAhsbRefusesValuesOutOfRange(int alpha, float hue, float saturation, float brightness)
	{
		Assert.Throws<ArgumentOutOfRangeException>(() => ColorTools.FromAhsb(alpha, hue, saturation, brightness));
	}

	[Fact]
	public void ConvertsRgbaNamesAndContrast()
	{
		// Bytes from high to low are alpha, blue, green, red: 0x80FF0010 gives A 0x80, B 0xFF, G 0
		// and R 0x10, and ToRgba packs them back the same way.
		Assert.Equal("128,16,0,255", Argb(ColorTools.FromRgba(0x80FF0010)));
		Assert.Equal(0x80FF0010u, Color.FromArgb(128, 16, 0, 255).ToRgba());
		// Pure red is perceived at 139 out of 255, and black at 0.
		Assert.Equal(new byte[] { 139, 0 }, new[] { Color.Red.GetPerceivedBrightness(), Color.Black.GetPerceivedBrightness() });
		Assert.Equal("Red", Color.FromArgb(255, 0, 0).ToNamedColor().Name);
		// When no named colour matches, the out value still holds the colour passed in.
		Assert.False(Color.FromArgb(1, 2, 3).TryGetNamedColor(out var named));
		Assert.Equal("255,1,2,3", Argb(named));
		// Both transparent entries and yellow get black text, and navy gets white.
		Assert.Equal(new[] { Color.Black, Color.White, Color.Black, Color.White },
			new[] { Color.Transparent, Color.FromArgb(0, 255, 255, 255), Color.Yellow, Color.Navy }.Select(ColorTools.CalculateContrastingBlackOrWhiteColor));
	}

	[Fact]
	public void ProcessPixelsRewritesEveryPixel()
	{
		using (var bitmap = new Bitmap(3, 2))
		{
			bitmap.SetPixel(2, 1, Color.FromArgb(200, 10, 20, 30));
			// A new 32bpp bitmap reads as transparent black, so every untouched pixel comes back
			// with alpha 7, and the one set pixel has its red and blue swapped.
			BitmapTools.ProcessPixels(bitmap, c => Color.FromArgb(c.A == 0 ? 7 : c.A, c.B, c.G, c.R));

			Assert.Equal("200,30,20,10", Argb(bitmap.GetPixel(2, 1)));
			Assert.Equal("7,0,0,0", Argb(bitmap.GetPixel(0, 0)));
		}
	}

	[Fact]
	public void ProcessPixelsGivesPixelsWithoutAlphaAsOpaque()
	{
		using (var bitmap = new Bitmap(2, 1, PixelFormat.Format24bppRgb))
		{
			bitmap.SetPixel(0, 0, Color.FromArgb(10, 20, 30));
			bitmap.SetPixel(1, 0, Color.FromArgb(40, 50, 60));
			var seen = new List<string>();
			// For a 24bpp bitmap the callback sees each pixel with alpha 255, in order along the
			// row.
			BitmapTools.ProcessPixels(bitmap, c => { seen.Add(Argb(c)); return Color.FromArgb(255, c); });

			Assert.Equal(new[] { "255,10,20,30", "255,40,50,60" }, seen);
			Assert.Equal("255,40,50,60", Argb(bitmap.GetPixel(1, 0)));
		}
	}

	[Fact]
	public void ResizeImageTakesAnImageWithoutResolution()
	{
		// Resizing a bitmap whose resolution was never set still gives the requested size.
		using (var bitmap = new Bitmap(8, 4))
		using (var resized = bitmap.ResizeImage(4, 2))
			Assert.Equal(new Size(4, 2), resized.Size);
	}

	[Fact]
	public void ResizeImageScalesAndKeepsTheResolution()
	{
		using (var bitmap = new Bitmap(8, 4))
		{
			bitmap.SetResolution(300, 150);
			using (var g = Graphics.FromImage(bitmap))
				g.Clear(Color.Red);

			using (var resized = bitmap.ResizeImage(4, 2))
			{
				Assert.Equal(new Size(4, 2), resized.Size);
				// Resizing keeps the separate horizontal and vertical resolutions, and an inner
				// pixel of a solid red fill stays exactly red.
				Assert.Equal(new[] { 300f, 150f }, new[] { resized.HorizontalResolution, resized.VerticalResolution });
				Assert.Equal("255,255,0,0", Argb(resized.GetPixel(1, 1)));
			}
		}
	}
}
