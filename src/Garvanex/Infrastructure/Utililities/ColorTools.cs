/*
 * Extension helpers for System.Drawing colors. They blend two colors linearly, flatten a
 * translucent color onto a background, and lighten or darken a color. They also convert
 * hue/saturation/brightness to RGB, pack colors into a uint with red in the low byte, find a
 * matching KnownColor and choose black or white text for contrast.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Garvanex.Infrastructure.Utililities
{
  public static class ColorTools
  {
    #region " Public Methods "

    /// <summary>
    /// Per channel this is color1*(1-amount)+color2*amount, truncated: amount 0.25 from 0 toward
    /// 200 gives 50. An amount outside 0..1 can push a channel past 0..255, which Color.FromArgb
    /// rejects.
    /// </summary>
    public static Color Blend(this Color color1, Color color2, float amount)
    {
      var mixBy = 1.0f - amount;

      return Color.FromArgb(
        (int)(color1.A * mixBy + color2.A * amount),
        (int)(color1.R * mixBy + color2.R * amount),
        (int)(color1.G * mixBy + color2.G * amount),
        (int)(color1.B * mixBy + color2.B * amount));
    }

    public static Color RemoveAlpha(this Color foreground, Color background)
    {
      if (foreground.A == 255)
        return foreground;

      // Composites over the background: a red (255,0,0) at alpha 128 over white gives alpha about
      // 0.502, R 255 and G/B about 127.
      var alpha = foreground.A / 255d;
      var alphaC = 1 - alpha;

      return Color.FromArgb(
          255,
          (byte)(foreground.R * alpha + background.R * alphaC),
          (byte)(foreground.G * alpha + background.G * alphaC),
          (byte)(foreground.B * alpha + background.B * alphaC));
    }

    public static Color RemoveAlpha(this Color foreground)
    {
      return foreground.RemoveAlpha(Color.White);
    }

    /// <summary>
    /// A negative factor scales toward black (-0.25 turns R 200 into 150); a positive one moves
    /// toward 255 (0.5 turns 100 into 177). Factors outside -1..1 give out-of-range channels that
    /// FromArgb rejects.
    /// </summary>
    public static Color ChangeColorBrightness(this Color color, float correctionFactor)
    {
      float red = color.R;
      float green = color.G;
      float blue = color.B;

      if (correctionFactor < 0)
      {
        correctionFactor = 1 + correctionFactor;
        red *= correctionFactor;
        green *= correctionFactor;
        blue *= correctionFactor;
      }
      else
      {
        red = (255 - red) * correctionFactor + red;
        green = (255 - green) * correctionFactor + green;
        blue = (255 - blue) * correctionFactor + blue;
      }

      return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
    }

    public static Color FromAhsb(int alpha, float hue, float saturation, float brightness)
    {
      if (0 > alpha || 255 < alpha)
        throw new ArgumentOutOfRangeException("alpha", alpha, "Value must be within a range of 0 - 255.");
      if (0f > hue || 360f < hue)
        throw new ArgumentOutOfRangeException("hue", hue, "Value must be within a range of 0 - 360.");
      if (0f > saturation || 1f < saturation)
        throw new ArgumentOutOfRangeException("saturation", saturation, "Value must be within a range of 0 - 1.");
      if (0f > brightness || 1f < brightness)
        throw new ArgumentOutOfRangeException("brightness", brightness, "Value must be within a range of 0 - 1.");

      if (0 == saturation)
        return Color.FromArgb(alpha, Convert.ToInt32(brightness * 255),
                                              Convert.ToInt32(brightness * 255),
                                              Convert.ToInt32(brightness * 255));

      float fMax, fMid, fMin;
      int iSextant, iMax, iMid, iMin;

      // brightness is used as HSL lightness: at 0.5 with saturation 1, fMax is 1 and fMin is 0.
      if (0.5 < brightness)
      {
        fMax = brightness - (brightness * saturation) + saturation;
        fMin = brightness + (brightness * saturation) - saturation;
      }
      else
      {
        fMax = brightness + (brightness * saturation);
        fMin = brightness - (brightness * saturation);
      }

      // Hue 360 gives sextant 6, which falls to the default branch, the same as hue 0.
      iSextant = (int)Math.Floor(hue / 60f);
      if (300f <= hue)
      {
        hue -= 360f;
      }
      hue /= 60f;
      // Reduces hue to its offset within its pair of sextants, so fMid ramps between fMin and
      // fMax. For hue 90: sextant 1, 1.5 minus 2 gives -0.5, and the odd branch puts fMid halfway.
      hue -= 2f * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
      if (0 == iSextant % 2)
      {
        fMid = hue * (fMax - fMin) + fMin;
      }
      else
      {
        fMid = fMin - hue * (fMax - fMin);
      }

      iMax = Convert.ToInt32(fMax * 255);
      iMid = Convert.ToInt32(fMid * 255);
      iMin = Convert.ToInt32(fMin * 255);

      // Each sextant assigns max, mid and min to different channels; hue 90 lands in case 1 with
      // green highest, giving yellow-green.
      switch (iSextant)
      {
        case 1:
          return Color.FromArgb(alpha, iMid, iMax, iMin);
        case 2:
          return Color.FromArgb(alpha, iMin, iMax, iMid);
        case 3:
          return Color.FromArgb(alpha, iMin, iMid, iMax);
        case 4:
          return Color.FromArgb(alpha, iMid, iMin, iMax);
        case 5:
          return Color.FromArgb(alpha, iMax, iMin, iMid);
        default:
          return Color.FromArgb(alpha, iMax, iMid, iMin);
      }
    }

#pragma warning disable 1591

    /// <summary>
    /// Returns the brightness of the given color
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static byte GetPerceivedBrightness(this Color color)
    {
      // A weighted root-mean-square of the channels; the weights sum to 1, so white gives 255 and
      // black 0.
      return (byte)Math.Sqrt(color.R * color.R * 0.299 + color.G * color.G * 0.587 + color.B * color.B * 0.114);
    }


    /// <summary>
    /// Byte order from low to high is R, G, B, A, the inverse of ToRgba below, so 0x80FF0000 is
    /// blue at alpha 0x80.
    /// </summary>
    public static Color FromRgba(uint rgba)
    {
      byte bA = ((byte)((rgba >> 24 & 255)));
      byte bB = ((byte)((rgba >> 16 & 255)));
      byte bG = ((byte)((rgba >> 8 & 255)));
      byte bR = ((byte)((rgba & 255)));
      return Color.FromArgb(bA, bR, bG, bB);
    }

    public static uint ToRgba(this Color color)
    {
      return ((uint)color.R) | ((uint)color.G << 8) | ((uint)color.B << 16) | ((uint)color.A << 24);
    }

    public static bool TryGetNamedColor(this Color color, out Color namedColor)
    {
      // Every KnownColor value is compared by ARGB, including system colors, and the first match
      // in enum order wins. If none matches, namedColor is set to the input.
      foreach (var value in Enum.GetValues(typeof(KnownColor)).Cast<KnownColor>())
      {
        namedColor = Color.FromKnownColor(value);
        if (namedColor.ToArgb() == color.ToArgb())
        {
          return true;
        }
      }
      namedColor = color;
      return false;

    }

    /// <summary>
    /// Return the known named color equivalent to the provided <paramref name="color"/>
    /// </summary>
    /// <param name="color">Color to return the named color for</param>
    /// <returns>The named color, or the provided color when none matches</returns>
    public static Color ToNamedColor(this Color color)
    {
      if (!TryGetNamedColor(color, out var namedColor))
        return color;
      return namedColor;
    }

    /// <summary>
    /// Returns black or white, to keep a legible contrast with the provided color, following the 'YIQ' brightness contrast formula.
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static Color CalculateContrastingBlackOrWhiteColor(this Color color)
    {
      // Color equality also compares the name, so only the named Transparent matches here; any
      // other zero-alpha color returns White on the next check.
      if (color == Color.Transparent)
      return Color.Black;

      if (color.A == 0)
        return Color.White;

      // a is one minus the weighted luminance fraction: yellow (255,255,0) gives 0.886, so a is
      // 0.114 and the result is Black.
      double a = 1 - (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;

      return (a < 0.5) ? Color.Black : Color.White;
    }

#pragma warning restore 1591
    #endregion
  }
}
