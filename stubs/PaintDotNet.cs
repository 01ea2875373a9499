// Stand-in for Paint.NET's effect API, namespace PaintDotNet: not the host's code, only the
// members that the plug-in and the example host call.
using System;
using System.Drawing;

namespace PaintDotNet
{
	public interface IPluginSupportInfo
	{
		string Author { get; }
		string Copyright { get; }
		string DisplayName { get; }
		Version Version { get; }
		Uri WebsiteUri { get; }
	}

	// Names the class that gives an effect's support info.
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginSupportInfoAttribute : Attribute
	{
		public PluginSupportInfoAttribute(Type type)
		{
			Type = type;
		}

		public Type Type { get; }
		public string DisplayName { get; set; }
	}

	public static class SubmenuNames
	{
		public const string Stylize = "Stylize";
	}

	public struct ColorBgra
	{
		public byte B, G, R, A;

		public static ColorBgra Black => FromBgra(0, 0, 0, 255);
		public static ColorBgra White => FromBgra(255, 255, 255, 255);

		public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
		{
			return new ColorBgra { B = b, G = g, R = r, A = a };
		}

		// Moves every channel of ca towards cb by cbAlpha/255: 0 keeps ca, 255 gives cb.
		public static ColorBgra Blend(ColorBgra ca, ColorBgra cb, byte cbAlpha)
		{
			return Lerp(ca, cb, cbAlpha / 255f);
		}

		internal static ColorBgra Lerp(ColorBgra a, ColorBgra b, float t)
		{
			return FromBgra(Lerp(a.B, b.B, t), Lerp(a.G, b.G, t), Lerp(a.R, b.R, t), Lerp(a.A, b.A, t));
		}

		private static byte Lerp(byte a, byte b, float t)
		{
			return (byte)(a + (b - a) * t + 0.5f);
		}
	}

	public sealed class Surface
	{
		private readonly ColorBgra[,] pixels;

		public Surface(int width, int height)
		{
			pixels = new ColorBgra[width, height];
		}

		public int Width => pixels.GetLength(0);
		public int Height => pixels.GetLength(1);
		public Rectangle Bounds => new Rectangle(0, 0, Width, Height);

		public ColorBgra this[int x, int y]
		{
			get { return pixels[x, y]; }
			set { pixels[x, y] = value; }
		}

		// Interpolates between the four pixels around (x, y), pixel (i, j) standing at the whole
		// point (i, j); a point outside the surface takes the nearest edge.
		public ColorBgra GetBilinearSample(float x, float y)
		{
			x = Math.Max(0, Math.Min(x, Width - 1));
			y = Math.Max(0, Math.Min(y, Height - 1));
			int x0 = (int)x, y0 = (int)y;
			int x1 = Math.Min(x0 + 1, Width - 1), y1 = Math.Min(y0 + 1, Height - 1);
			ColorBgra top = ColorBgra.Lerp(pixels[x0, y0], pixels[x1, y0], x - x0);
			ColorBgra bottom = ColorBgra.Lerp(pixels[x0, y1], pixels[x1, y1], x - x0);
			return ColorBgra.Lerp(top, bottom, y - y0);
		}
	}

	public sealed class RenderArgs
	{
		public RenderArgs(Surface surface)
		{
			Surface = surface;
		}

		public Surface Surface { get; }
		public int Width => Surface.Width;
		public int Height => Surface.Height;
	}

	// A selection; in this stand-in it is always a rectangle.
	public sealed class PdnRegion
	{
		private readonly Rectangle bounds;

		public PdnRegion(Rectangle bounds)
		{
			this.bounds = bounds;
		}

		public Rectangle GetBoundsInt()
		{
			return bounds;
		}
	}
}
