// Does the host's part for an effect plug-in, through the stand-in in stubs/: loads the DLL,
// prints what the host shows, and renders the selection of an image when one is given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace Example
{
	/// <summary>
	/// Acts as a plug-in host: prints the effect's metadata, options and dialog texts, and, given
	/// input and output paths, applies Name=value options and renders the image.
	/// </summary>
	public static class Program
	{
		// example [--lang fr|ru] PLUGIN.dll [INPUT.png OUTPUT.png [Name=value ...]
		//         [--selection X,Y,WIDTH,HEIGHT] [--primary RRGGBB] [--secondary RRGGBB]]
		public static int Main(string[] args)
		{
			// Arguments fall into three groups: "--name value" pairs go to options, anything with
			// '=' to values, the rest to files as plug-in, input, output. "--lang fr a.dll in.png
			// out.png Width=10" yields one option, three files and one value.
			Dictionary<string, string> options = new Dictionary<string, string>();
			List<string> files = new List<string>(), values = new List<string>();
			for (int i = 0; i < args.Length; ++i)
			{
				if (args[i].StartsWith("--")) options[args[i].Substring(2)] = args[++i];
				else if (args[i].Contains("=")) values.Add(args[i]);
				else files.Add(args[i]);
			}

			// As the host's language setting does, before the effect type is first touched.
			CultureInfo.CurrentUICulture = new CultureInfo(options.TryGetValue("lang", out string lang) ? lang : "en");

			// The first exported concrete PropertyBasedEffect is used; First throws if the DLL has
			// none.
			Type type = Assembly.LoadFrom(files[0]).GetExportedTypes()
				.First(t => !t.IsAbstract && typeof(PropertyBasedEffect).IsAssignableFrom(t));
			PropertyBasedEffect effect = (PropertyBasedEffect)Activator.CreateInstance(type);
			Type infoType = type.GetCustomAttribute<PluginSupportInfoAttribute>().Type;
			IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(infoType);

			Console.WriteLine($"Effect: {effect.Name}\nSubmenu: {effect.SubMenuName}\nFlags: {effect.EffectFlags}\nIcon: {effect.Image.Width}x{effect.Image.Height}");
			Console.WriteLine($"Author: {info.Author}\nCopyright: {info.Copyright}\nDisplay name: {info.DisplayName}\nVersion: {info.Version}\nWebsite: {info.WebsiteUri}");
			// Keywords and description are not IPluginSupportInfo members, so they are read by
			// property name through reflection.
			Console.WriteLine($"Keywords: {infoType.GetProperty("plugin_browser_Keywords").GetValue(info)}");
			Console.WriteLine($"Description: {infoType.GetProperty("plugin_browser_Description").GetValue(info)}");

			// The same props is listed here, changed by the command-line values and handed to the
			// render in the config token.
			PropertyCollection props = effect.CreatePropertyCollection();
			ControlInfo configUI = effect.CreateConfigUI(props);
			Console.WriteLine("Options:");
			foreach (Property property in props)
			{
				// A checkbox with an empty display name shows its description as its label.
				string label = (string)configUI.GetPropertyControlValue(property.Name, ControlInfoPropertyNames.DisplayName);
				if (label.Length == 0) label = (string)configUI.GetPropertyControlValue(property.Name, ControlInfoPropertyNames.Description);
				// Only Int32Property has a range: an integer prints as "(16, 1 to 200)" where a
				// boolean prints as "(True)".
				string range = property is Int32Property int32 ? $", {int32.MinValue} to {int32.MaxValue}" : "";
				Console.WriteLine($"  {property.Name} ({property.DefaultValue}{range}): {label}");
			}
			PropertyCollection window = effect.CreateWindowProperties();
			Console.WriteLine($"Window title: {window[ControlInfoPropertyNames.WindowTitle].Value}");
			Console.WriteLine($"Help text ({window[ControlInfoPropertyNames.WindowHelpContentType].Value}):\n{window[ControlInfoPropertyNames.WindowHelpContent].Value}");
			if (files.Count < 3) return 0;

			foreach (string[] pair in values.Select(v => v.Split('=')))
			{
				Property property = props[pair[0]];
				try
				{
					// Booleans use bool.Parse and all else int.Parse; the Value setter runs
					// Validate, which for Int32Property throws ArgumentOutOfRangeException outside
					// MinValue to MaxValue.
					property.Value = property is BooleanProperty ? (object)bool.Parse(pair[1]) : int.Parse(pair[1]);
				}
				catch (ArgumentOutOfRangeException e)
				{
					// Prints only the message's first line, the range sentence Validate wrote, and
					// stops before any image is read.
					Console.Error.WriteLine("Refused: " + e.Message.Split('\n')[0]);
					return 1;
				}
			}

			Bitmap image = new Bitmap(files[1]);
			// Both surfaces start as the image, so pixels the effect doesn't write keep their
			// colour in dst; FromBgra takes blue first, hence the reversed channel order.
			Surface src = new Surface(image.Width, image.Height), dst = new Surface(image.Width, image.Height);
			for (int y = 0; y < image.Height; ++y)
				for (int x = 0; x < image.Width; ++x)
				{
					Color c = image.GetPixel(x, y);
					src[x, y] = dst[x, y] = ColorBgra.FromBgra(c.B, c.G, c.R, c.A);
				}

			Rectangle? selection = null;
			if (options.TryGetValue("selection", out string s))
			{
				// "10,10,40,60" is the rectangle at (10,10), 40 wide and 60 tall; GetSelection
				// clips it to the image.
				int[] r = s.Split(',').Select(int.Parse).ToArray();
				selection = new Rectangle(r[0], r[1], r[2], r[3]);
			}
			effect.EnvironmentParameters = new EffectEnvironmentParameters(
				ParseColor(options, "primary", ColorBgra.Black), ParseColor(options, "secondary", ColorBgra.White), src, selection);
			effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
			effect.Render(new[] { effect.EnvironmentParameters.GetSelection(src.Bounds).GetBoundsInt() }, 0, 1);

			Bitmap output = new Bitmap(image.Width, image.Height);
			for (int y = 0; y < image.Height; ++y)
				for (int x = 0; x < image.Width; ++x)
					output.SetPixel(x, y, Color.FromArgb(dst[x, y].A, dst[x, y].R, dst[x, y].G, dst[x, y].B));
			output.Save(files[2], System.Drawing.Imaging.ImageFormat.Png);
			Console.WriteLine("Wrote " + files[2]);
			return 0;
		}

		private static ColorBgra ParseColor(Dictionary<string, string> options, string name, ColorBgra otherwise)
		{
			if (!options.TryGetValue(name, out string hex)) return otherwise;
			// "FF8000" gives 0xFF8000: the low byte 0x00 goes to blue, 0x80 to green and 0xFF to
			// red, with alpha fixed at 255; the byte casts drop any higher bits.
			int rgb = Convert.ToInt32(hex, 16);
			return ColorBgra.FromBgra((byte)rgb, (byte)(rgb >> 8), (byte)(rgb >> 16), 255);
		}
	}
}
