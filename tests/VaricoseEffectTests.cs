/*
 * Drives VaricoseEffectPlugin through the steps a host takes and checks the results. Metadata
 * tests read the effect's name, icon, submenu and flags, its support info found through the class
 * attribute, the browser texts under other UI cultures, and the dialog's options, labels and
 * window texts. Rendering tests go through the Render helper, which sets options by name on a
 * fresh property collection, fills a gray image, sets the environment, calls SetRenderInfo and
 * then Render, and returns the destination surface for pixel checks. Language tests run the effect
 * in fresh application domains.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using Xunit;

namespace VaricoseEffect.Tests
{
	public class VaricoseEffectTests
	{
		/// <summary>
		/// FromBgra takes blue, green, red, alpha, so Red sets only the third channel and Blue only
		/// the first, and neither has any green.
		/// </summary>
		private static readonly ColorBgra Gray = ColorBgra.FromBgra(128, 128, 128, 255);
		private static readonly ColorBgra Red = ColorBgra.FromBgra(0, 0, 255, 255);
		private static readonly ColorBgra Blue = ColorBgra.FromBgra(255, 0, 0, 255);

		// Does the host's part: sets the options by name and value, renders the selection of a
		// gray 60x80 image with primary red and secondary blue, and returns the result.
		private static Surface Render(Rectangle? selection, params object[] options)
		{
			// A null rendered rectangle makes the other overload render the selection's bounds.
			return Render(selection, null, options);
		}

		// Renders the rectangle given, or the selection's bounds where none is given.
		private static Surface Render(Rectangle? selection, Rectangle? rendered, params object[] options)
		{
			VaricoseEffectPlugin effect = new VaricoseEffectPlugin();
			PropertyCollection props = effect.CreatePropertyCollection();
			// Options come in name, value pairs, and a name may be a PropertyNames value because
			// the collection matches by ToString. Each assignment runs the property's Validate, so
			// an out-of-range integer throws here.
			for (int i = 0; i < options.Length; i += 2) props[options[i]].Value = options[i + 1];
			// Both surfaces start all gray, so any pixel the effect leaves alone reads as Gray,
			// which the assertions treat as untouched.
			Surface src = new Surface(60, 80), dst = new Surface(60, 80);
			for (int y = 0; y < 80; ++y)
				for (int x = 0; x < 60; ++x)
					src[x, y] = dst[x, y] = Gray;
			effect.EnvironmentParameters = new EffectEnvironmentParameters(Red, Blue, src, selection);
			effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
			// GetSelection clips the selection to the 60x80 bounds, or gives the whole image when
			// it is null; startIndex 0 and length 1 cover the single rectangle.
			effect.Render(new[] { rendered ?? effect.EnvironmentParameters.GetSelection(src.Bounds).GetBoundsInt() }, 0, 1);
			return dst;
		}

		private static ColorBgra[] Row(Surface surface, int y)
		{
			return Enumerable.Range(0, surface.Width).Select(x => surface[x, y]).ToArray();
		}

		[Fact]
		public void TheHostLoadsTheEffect()
		{
			VaricoseEffectPlugin effect = new VaricoseEffectPlugin();

			Assert.Equal("Varicose 2", effect.Name);
			Assert.Equal(new Size(16, 16), effect.Image.Size);
			Assert.Equal("Stylize", effect.SubMenuName);
			Assert.Equal(EffectFlags.Configurable, effect.EffectFlags);
		}

		[Fact]
		public void PluginSupportInfoDescribesThePlugin()
		{
			// As the host finds it: through the effect's attribute.
			PluginSupportInfoAttribute attribute = typeof(VaricoseEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>();
			PluginSupportInfo info = (PluginSupportInfo)Activator.CreateInstance(attribute.Type);

			Assert.Equal("Varicose 2", attribute.DisplayName);
			Assert.Equal("MelraRio", info.Author);
			Assert.Equal("Copyright © 2018 by MelraRio", info.Copyright);
			Assert.Equal("Varicose 2", info.DisplayName);
			Assert.Equal(new Version(2, 0, 0, 0), info.Version);
			Assert.Equal("http://forums.getpaint.net/index.php?showtopic=112488", info.WebsiteUri.ToString());
			Assert.Equal("varicose|distortion|vein", info.plugin_browser_Keywords);
			Assert.StartsWith("Add Varicose veins", info.plugin_browser_Description);
		}

		// The browser texts follow the UI culture at the time they are read.
		[Theory]
		[InlineData("fr", "varice|déformation|veine", "Ajoute des veines")]
		[InlineData("ru", "ru|варикоз|варикозное|искажение|вена", "Добавить к изображению")]
		public void BrowserTextsFollowTheUICulture(string culture, string keywords, string description)
		{
			// The culture is restored in finally, so a failed assertion leaves no French or
			// Russian culture set for later tests on the thread.
			CultureInfo current = CultureInfo.CurrentUICulture;
			try
			{
				CultureInfo.CurrentUICulture = new CultureInfo(culture);
				PluginSupportInfo info = new PluginSupportInfo();
				Assert.Equal(keywords, info.plugin_browser_Keywords);
				Assert.StartsWith(description, info.plugin_browser_Description);
			}
			finally
			{
				CultureInfo.CurrentUICulture = current;
			}
		}

		[Fact]
		public void TheOptionsDialogHasNineOptionsWithDefaultsRangesAndLabels()
		{
			VaricoseEffectPlugin effect = new VaricoseEffectPlugin();
			PropertyCollection props = effect.CreatePropertyCollection();
			ControlInfo configUI = effect.CreateConfigUI(props);
			PropertyCollection window = effect.CreateWindowProperties();

			// An Int32Property prints as Name=Default:Min-Max, any other property as Name=Default,
			// with a bool as True or False; the array order also checks that the collection keeps
			// its given order.
			Assert.Equal(new[] { "UsePrimaryAndSecondary=True", "Frequency=16:1-200", "Width=4:2-200", "Thickness=1:1-200",
				"Chance=2:0-100", "Reseed=10:0-100000", "Blend=128:0-255", "ShinyLine=False", "Quality=0:0-5" },
				props.Select(p => p is Int32Property n ? $"{p.Name}={p.DefaultValue}:{n.MinValue}-{n.MaxValue}" : $"{p.Name}={p.DefaultValue}"));
			// The two empty display names belong to the two boolean options, whose labels are the
			// descriptions checked next, as the example host falls back to them.
			Assert.Equal(new[] { "", "Frequency", "Width", "Thickness of the edges", "Chance of splitting", "Reseed", "Intensity", "", "Quality (AA)" },
				props.Select(p => configUI.GetPropertyControlValue(p.Name, ControlInfoPropertyNames.DisplayName)));
			Assert.Equal("Use Primary and Secondary Colors", configUI.GetPropertyControlValue(VaricoseEffectPlugin.PropertyNames.UsePrimaryAndSecondary, ControlInfoPropertyNames.Description));
			Assert.Equal("Add a shiny line", configUI.GetPropertyControlValue(VaricoseEffectPlugin.PropertyNames.ShinyLine, ControlInfoPropertyNames.Description));
			Assert.Equal("Varicose 2", window[ControlInfoPropertyNames.WindowTitle].Value);
			Assert.Equal(WindowHelpContentType.PlainText, window[ControlInfoPropertyNames.WindowHelpContentType].Value);
			Assert.Equal("Varicose 2 V2.0.0.0\n\nAdd Varicose veins to the picture. \nBased on Varicose plugin by galvedor.\n\nCopyright © 2018 by MelraRio\nAll rights reserved.",
				window[ControlInfoPropertyNames.WindowHelpContent].Value);
		}

		[Fact]
		public void VeinsAreRenderedInsideTheSelectionOnly()
		{
			// The selection covers x 10 to 49 and y 10 to 69, since Rectangle.Contains excludes
			// the right and bottom edges; all else must stay Gray.
			Rectangle selection = new Rectangle(10, 10, 40, 60);
			Surface result = Render(selection);

			for (int y = 0; y < 80; ++y)
				for (int x = 0; x < 60; ++x)
					if (!selection.Contains(x, y)) Assert.Equal(Gray, result[x, y]);
			// Frequency 16 in a width of 40 puts a vein in every few columns of every row.
			Assert.All(Enumerable.Range(10, 60), y => Assert.Contains(Row(result, y), c => !c.Equals(Gray)));
		}

		[Fact]
		public void QualityAntiAliasesTheVeinEdges()
		{
			// plain keeps the default Quality 0 and smooth sets 2; both keep the default Reseed of
			// 10, so the same veins are compared. One such pixel in any row passes.
			Surface plain = Render(null);
			Surface smooth = Render(null, VaricoseEffectPlugin.PropertyNames.Quality, 2);

			// Pixels that plain rendering leaves bare next to a vein take part of its colour.
			Assert.Contains(Enumerable.Range(0, 80), y => Enumerable.Range(0, 60).Any(x => plain[x, y].Equals(Gray) && !smooth[x, y].Equals(Gray)));
		}

		[Fact]
		public void AReseedAboveZeroRepeatsTheSameVeins()
		{
			// Two separate effect instances with Reseed 7 must match row by row over all 80 rows.
			Surface first = Render(null, VaricoseEffectPlugin.PropertyNames.Reseed, 7);
			Surface second = Render(null, VaricoseEffectPlugin.PropertyNames.Reseed, 7);

			Assert.All(Enumerable.Range(0, 80), y => Assert.Equal(Row(first, y), Row(second, y)));
		}

		// One strand, Width 4 at full intensity: the spine and the near edge in the primary
		// colour, the far edge in the secondary. Thickness 200 is capped at 2 of the 4 pixels.
		[Theory]
		[InlineData(true, 255, 0, 0, 0, 0, 255)]
		[InlineData(false, 0, 0, 0, 255, 255, 255)]
		public void TheEdgesAreCappedAndColouredByTheColourOption(bool usePrimaryAndSecondary, byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
		{
			// Frequency 1 and Chance 0 leave one unsplit strand, Blend 255 paints at full
			// strength, and Thickness 200 is the largest value allowed, so its cap shows.
			Surface result = Render(null, VaricoseEffectPlugin.PropertyNames.UsePrimaryAndSecondary, usePrimaryAndSecondary,
				VaricoseEffectPlugin.PropertyNames.Frequency, 1, VaricoseEffectPlugin.PropertyNames.Chance, 0,
				VaricoseEffectPlugin.PropertyNames.Thickness, 200, VaricoseEffectPlugin.PropertyNames.Blend, 255);

			// The strand's non-gray pixels in row 0, left to right: red, red, blue, blue with the
			// palette colours on, black, black, white, white with them off.
			ColorBgra[] vein = Row(result, 0).Where(c => !c.Equals(Gray)).ToArray();
			Assert.Equal(new[] { ColorBgra.FromBgra(b1, g1, r1, 255), ColorBgra.FromBgra(b1, g1, r1, 255),
				ColorBgra.FromBgra(b2, g2, r2, 255), ColorBgra.FromBgra(b2, g2, r2, 255) }, vein);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TheShinyLineIsWhite(bool shinyLine)
		{
			// Width 10 leaves room for the line. Pure white can only come from the line, since
			// gray, red and blue have green 128 or 0, so any blend of them keeps green at most
			// 128.
			Surface result = Render(null, VaricoseEffectPlugin.PropertyNames.ShinyLine, shinyLine, VaricoseEffectPlugin.PropertyNames.Width, 10);

			Assert.Equal(shinyLine, Row(result, 0).Any(c => c.R == 255 && c.G == 255 && c.B == 255));
		}

		[Fact]
		public void AStrandInASelectionRightOfTheImageEdgeReachesItsBottom()
		{
			// The selection spans x 20 to 23 over the full height; with one unsplit strand of
			// Width 2, row 79 must still hold a vein pixel.
			Surface result = Render(new Rectangle(20, 0, 4, 80), VaricoseEffectPlugin.PropertyNames.Frequency, 1,
				VaricoseEffectPlugin.PropertyNames.Chance, 0, VaricoseEffectPlugin.PropertyNames.Width, 2);

			Assert.Contains(Row(result, 79), c => !c.Equals(Gray));
		}

		// Renders one column left of the selection too: a branch written there would show in it.
		[Fact]
		public void ABranchAtTheSelectionsLeftEdgeStaysInsideIt()
		{
			// Ten reseeds with Chance 100 put branches in different places; the rendered rectangle
			// starts at x 19, one column left of the selection, and that column must stay Gray in
			// every row.
			for (int reseed = 1; reseed <= 10; ++reseed)
			{
				Surface result = Render(new Rectangle(20, 0, 4, 80), new Rectangle(19, 0, 5, 80), VaricoseEffectPlugin.PropertyNames.Frequency, 1,
					VaricoseEffectPlugin.PropertyNames.Chance, 100, VaricoseEffectPlugin.PropertyNames.Reseed, reseed);

				for (int y = 0; y < 80; ++y) Assert.Equal(Gray, result[19, y]);
			}
		}

		// The name is read into a static field when the type is first touched, so each language
		// loads the effect in an application domain of its own, as a host started in it would.
		[Theory]
		[InlineData("fr", "Varices 2", "Fréquence", "Tous droits réservés.")]
		[InlineData("ru", "Варикоз 2", "Частота", "Все права защищены.")]
		public void NameLabelsAndHelpFollowTheHostLanguage(string language, string name, string frequency, string rights)
		{
			// The new domain copies the current setup, so it resolves the same assemblies, while
			// its culture and static fields are its own.
			AppDomain domain = AppDomain.CreateDomain(language, null, AppDomain.CurrentDomain.SetupInformation);
			CultureInfo culture = CultureInfo.CurrentUICulture;
			try
			{
				// DoCallBack takes a method without arguments, so the language goes in, and the
				// results come back, as domain data under fixed keys.
				domain.SetData("language", language);
				domain.DoCallBack(LoadInLanguage);
				Assert.Equal(name, domain.GetData("name"));
				Assert.Equal(frequency, domain.GetData("frequency"));
				Assert.Equal(name, domain.GetData("title"));
				Assert.EndsWith(rights, (string)domain.GetData("help"));
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
				AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// Runs inside the new domain: the culture is set before VaricoseEffectPlugin is first
		/// touched there, so its static name is read in that language.
		/// </summary>
		private static void LoadInLanguage()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			CultureInfo.CurrentUICulture = new CultureInfo((string)domain.GetData("language"));
			VaricoseEffectPlugin effect = new VaricoseEffectPlugin();
			PropertyCollection window = effect.CreateWindowProperties();
			domain.SetData("name", effect.Name);
			domain.SetData("frequency", effect.CreateConfigUI(effect.CreatePropertyCollection())
				.GetPropertyControlValue(VaricoseEffectPlugin.PropertyNames.Frequency, ControlInfoPropertyNames.DisplayName));
			domain.SetData("title", window[ControlInfoPropertyNames.WindowTitle].Value);
			domain.SetData("help", window[ControlInfoPropertyNames.WindowHelpContent].Value);
		}
	}
}
