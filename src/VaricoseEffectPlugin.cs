using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace VaricoseEffect
{
	// We can also use our complete class name (VaricoseEffect.PluginSupportInfo)
	public class PluginSupportInfo : IPluginSupportInfo
	{
		public string Author
		{
			get
			{
				return "MelraRio";
			}
		}

		public string Copyright
		{
			get
			{
				// Reads the first AssemblyCopyrightAttribute declared on this assembly, so the
				// text comes from assembly metadata and not from this class.
				return ((AssemblyCopyrightAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
			}
		}

		public string DisplayName
		{
			get
			{
				return ((AssemblyProductAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
			}
		}

		public Version Version
		{
			get
			{
				return GetType().Assembly.GetName().Version;
			}
		}

		public Uri WebsiteUri
		{
			get
			{
				return new Uri("http://forums.getpaint.net/index.php?showtopic=112488");
			}
		}
		
		// The keywords displayed in the Plugins browser window
		// This is in English, but it could be different depending on
		// the end user's language.
        public string plugin_browser_Keywords
        {
               get 
               {
                     // Matches only the exact culture names "fr" and "ru", so a regional name such
                     // as "fr-FR" falls through to the English keywords, which are joined by '|'.
                     switch (CultureInfo.CurrentUICulture.Name)
                     {
                         case "fr":
                              return "varice|déformation|veine";
                         case "ru":
                              return "ru|варикоз|варикозное|искажение|вена";
                         default:
                             return "varicose|distortion|vein";
                     }
               }
        }
        
        // The Description displayed in the Plugins browser window
        // This is in English, but it could be different depending on
        // the end user's language.
        public string plugin_browser_Description
		{
		     get
               {
                     // Uses the same culture test as the keywords, and its text matches
                     // StaticDescription case for case.
                     switch (CultureInfo.CurrentUICulture.Name)
                     {
                         case "fr":
                              return "Ajoute des veines à varice sur l'image. \nBasé sur l'effet Varicose de galvedor.";
                         case "ru":
                              return "Добавить к изображению варикозное расширение вен. \nНа основе плагина Varicose от galvedor.";
                         default:
                             return "Add Varicose veins to the picture. \nBased on Varicose plugin by galvedor.";
                     }
               }
		}

	}
	
	// We can also use our complete class name (VaricoseEffect.VaricoseEffectPlugin)
	[PluginSupportInfo(typeof(PluginSupportInfo), DisplayName="Varicose 2")]
	public class VaricoseEffectPlugin : PropertyBasedEffect
	{
		//language var to determine languae of GUI
        public static string UILanguage = CultureInfo.CurrentUICulture.EnglishName;
		// Used for the effect's Name (first time we see it)
        public static string StaticName
        {
              get
              {
                       // Compares against UILanguage, which is captured once when the class is
                       // first used. A UI language change while running is therefore not seen
                       // here, unlike StaticDescription, which reads the current culture on every
                       // call. EnglishName must equal "French" or "Russian" exactly.
                       if (UILanguage == "French") 
                       {
                           return "Varices 2";
                       } 
                       else if (UILanguage == "Russian")
                       {
                           return "Варикоз 2";
                       }
                       else
                       {
                           return "Varicose 2";
                       }

              }
        }
        //Used for description
        public static string StaticDescription
        {
              get
              {
                     switch (CultureInfo.CurrentUICulture.Name)
                     {
                         case "fr":
                              return "Ajoute des veines à varice sur l'image. \nBasé sur l'effet Varicose de galvedor.";
                         case "ru":
                              return "Добавить к изображению варикозное расширение вен. \nНа основе плагина Varicose от galvedor.";
                         default:
                             return "Add Varicose veins to the picture. \nBased on Varicose plugin by galvedor.";
                     }
              }
        }
		// Used for the copyrigt
        public static string StaticCopyright
		{
		      get
                  {
                       if (UILanguage == "French") 
                       {
                           return "Copyright © 2018 par MelraRio\nTous droits réservés.";
                       } 
                       else if (UILanguage == "Russian")
                       {
                           return "Copyright ©MelraRio, 2018\n"+"Все права защищены.";
                       }
                       else
                       {
                           return "Copyright © 2018 by MelraRio\n"+"All rights reserved.";
                       }
                 }
		}
		// Used on the plugin menu item icon
		public static Image StaticIcon
		{
			get
			{
				// Loads Varicose.png as a manifest resource scoped to this type's namespace,
				// creating a new Bitmap on every get.
				return new Bitmap(typeof(VaricoseEffectPlugin), "Varicose.png");
			}
		}
		
		
		 //Used to set submenu
    	public static string SubmenuName
        {
              get
              {
                       return SubmenuNames.Stylize;
              }
        }
        
        // Create a Varicose Effect
        public VaricoseEffectPlugin()
			: base(StaticName, StaticIcon, SubmenuName, EffectFlags.Configurable)
		{
		}
		
		// Create a layout for the effect effect's options/parameters
		protected override PropertyCollection OnCreatePropertyCollection()
		{
			// The dialog shows its controls in the order of this list. Each Int32Property gives
			// its default, minimum and maximum in that order.
			List<Property> props = new List<Property>();

			props.Add(new BooleanProperty(PropertyNames.UsePrimaryAndSecondary, true));
			props.Add(new Int32Property(PropertyNames.Frequency, 16, 1, 200)); 
			// OnSetRenderInfo stores this value minus one, so the default of 4 gives a strand body
			// of 3 pixels to the right of its centre marker.
			props.Add(new Int32Property(PropertyNames.Width, 4, 2, 200));
			props.Add(new Int32Property(PropertyNames.Thickness, 1, 1, 200));
			// This is a percentage per row, which OnSetRenderInfo converts to a probability from 0
			// to 1.
			props.Add(new Int32Property(PropertyNames.Chance, 2, 0, 100));
			// Zero gives a new random pattern on every render setup, while any positive value
			// fixes the seed so the same veins come back.
			props.Add(new Int32Property(PropertyNames.Reseed, 10, 0, 100000));
			props.Add(new Int32Property(PropertyNames.Blend, 128, 0, 255));
			props.Add(new BooleanProperty(PropertyNames.ShinyLine, false));
            // Zero uses one grid lookup per pixel, and 1 to 5 switch OnRender to its multi-sample
            // path.
            props.Add(new Int32Property(PropertyNames.Quality, 0, 0, 5));

			// Create and return the PropertyCollection, passing in our List<Property>
			return new PropertyCollection(props);
		}
		
		// Create a User Interface for our effect effect's options/parameters
		protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
		{
			ControlInfo configUI = CreateDefaultConfigUI(props);

			// The blank display names leave these two checkboxes labelled only by the Description
			// text that each language branch below sets.
			configUI.SetPropertyControlValue(PropertyNames.UsePrimaryAndSecondary, ControlInfoPropertyNames.DisplayName, string.Empty);
           	configUI.SetPropertyControlValue(PropertyNames.ShinyLine, ControlInfoPropertyNames.DisplayName, string.Empty);
           	// Labels are chosen by UILanguage, and any language other than the two listed gets
           	// English.
           	if (UILanguage == "French") 
           	{
           	    configUI.SetPropertyControlValue(PropertyNames.UsePrimaryAndSecondary, ControlInfoPropertyNames.Description, "Utiliser les couleurs primaire et secondaire");
				configUI.SetPropertyControlValue(PropertyNames.Frequency, ControlInfoPropertyNames.DisplayName, "Fréquence");
                configUI.SetPropertyControlValue(PropertyNames.Width, ControlInfoPropertyNames.DisplayName, "Largeur interne");
                configUI.SetPropertyControlValue(PropertyNames.Thickness, ControlInfoPropertyNames.DisplayName, "Epaisseur des bords");
                configUI.SetPropertyControlValue(PropertyNames.Chance, ControlInfoPropertyNames.DisplayName, "Chance de dédoublement");
                configUI.SetPropertyControlValue(PropertyNames.Reseed, ControlInfoPropertyNames.DisplayName, "Reseed");
                configUI.SetPropertyControlValue(PropertyNames.Blend, ControlInfoPropertyNames.DisplayName, "Intensité");
                configUI.SetPropertyControlValue(PropertyNames.ShinyLine, ControlInfoPropertyNames.Description, "Ajouter une ligne brillante");
           	    configUI.SetPropertyControlValue(PropertyNames.Quality, ControlInfoPropertyNames.DisplayName, "Qualité (AA)");
           	}
           	else if (UILanguage == "Russian") 
           	{
           	   configUI.SetPropertyControlValue(PropertyNames.UsePrimaryAndSecondary, ControlInfoPropertyNames.Description, "Использовать основной и дополнительный цвета");
				configUI.SetPropertyControlValue(PropertyNames.Frequency, ControlInfoPropertyNames.DisplayName, "Частота");
                configUI.SetPropertyControlValue(PropertyNames.Width, ControlInfoPropertyNames.DisplayName, "Ширина");
                configUI.SetPropertyControlValue(PropertyNames.Thickness, ControlInfoPropertyNames.DisplayName, "Толщина краев");
                configUI.SetPropertyControlValue(PropertyNames.Chance, ControlInfoPropertyNames.DisplayName, "Вероятность расщепления");
                configUI.SetPropertyControlValue(PropertyNames.Reseed, ControlInfoPropertyNames.DisplayName, "Фактор случайности");
                configUI.SetPropertyControlValue(PropertyNames.Blend, ControlInfoPropertyNames.DisplayName, "Интенсивность");
                configUI.SetPropertyControlValue(PropertyNames.ShinyLine, ControlInfoPropertyNames.Description, "Добавить отблеск");
           	    configUI.SetPropertyControlValue(PropertyNames.Quality, ControlInfoPropertyNames.DisplayName, "Качество (сглаживание)");
           	}
           	else
           	{
           	   configUI.SetPropertyControlValue(PropertyNames.UsePrimaryAndSecondary, ControlInfoPropertyNames.Description, "Use Primary and Secondary Colors");
				configUI.SetPropertyControlValue(PropertyNames.Frequency, ControlInfoPropertyNames.DisplayName, "Frequency");
                configUI.SetPropertyControlValue(PropertyNames.Width, ControlInfoPropertyNames.DisplayName, "Width");
                configUI.SetPropertyControlValue(PropertyNames.Thickness, ControlInfoPropertyNames.DisplayName, "Thickness of the edges");
                configUI.SetPropertyControlValue(PropertyNames.Chance, ControlInfoPropertyNames.DisplayName, "Chance of splitting");
                configUI.SetPropertyControlValue(PropertyNames.Reseed, ControlInfoPropertyNames.DisplayName, "Reseed");
                configUI.SetPropertyControlValue(PropertyNames.Blend, ControlInfoPropertyNames.DisplayName, "Intensity");
                configUI.SetPropertyControlValue(PropertyNames.ShinyLine, ControlInfoPropertyNames.Description, "Add a shiny line");
           	    configUI.SetPropertyControlValue(PropertyNames.Quality, ControlInfoPropertyNames.DisplayName, "Quality (AA)");
           	}
           	
			return configUI;
		}
		
		// Set the window title and help text
		protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
		{
            props[ControlInfoPropertyNames.WindowHelpContentType].Value = WindowHelpContentType.PlainText;

            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
			string versionInfo = " V"+ver.Major+"."+ver.Minor+"."+ver.Build+"."+ver.Revision+"\n\n"+StaticDescription+"\n";
			
			//Plugin name in edit box(CTRL+F)
			props[ControlInfoPropertyNames.WindowTitle].Value = StaticName;
			//Name and Copyright with V.Maj.Min.Build.Rev in Plugin GUI
			props[ControlInfoPropertyNames.WindowHelpContent].Value = StaticName+versionInfo+"\n"+StaticCopyright;
			
			base.OnCustomizeConfigUIWindowProperties(props);
		}
		
		// Read the options and build the vein grid
		protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken,
			RenderArgs dstArgs, RenderArgs srcArgs)
		{
			// Effect's options/parameters
				mUsePrimaryAndSecondary = newToken.GetProperty<BooleanProperty>(PropertyNames.UsePrimaryAndSecondary).Value;
			mFrequency = newToken.GetProperty<Int32Property>(PropertyNames.Frequency).Value;
			// The stored value is one less than the slider, so mWidth counts the body cells drawn
			// after a strand's centre cell; a slider value of 4 gives the centre plus 3 cells.
			mWidth = newToken.GetProperty<Int32Property>(PropertyNames.Width).Value-1;
			mThickness = newToken.GetProperty<Int32Property>(PropertyNames.Thickness).Value;
			// A slider value of 2 becomes 0.02, which is compared against NextDouble once per
			// centre cell per row below.
			mChance = newToken.GetProperty<Int32Property>(PropertyNames.Chance).Value/100.0;
			mReseed = newToken.GetProperty<Int32Property>(PropertyNames.Reseed).Value;
			// The slider range of 0 to 255 fits a byte without loss.
			mBlend = (byte)newToken.GetProperty<Int32Property>(PropertyNames.Blend).Value;
			mShinyLine = newToken.GetProperty<BooleanProperty>(PropertyNames.ShinyLine).Value;
            mQuality = newToken.GetProperty<Int32Property>(PropertyNames.Quality).Value;
			
			// Caps the edge thickness at half of mWidth + 1, using integer division. With mWidth 3
			// the cap is 2, so a thickness of 5 becomes 2.
			if (mThickness > (mWidth+1)/ 2) mThickness = (mWidth+1)/ 2;
			
			// This is the bounding rectangle of the selection in surface coordinates. Strands are
			// drawn only inside it, and grid cells outside it stay 0.
			Rectangle selection = EnvironmentParameters.GetSelection(EnvironmentParameters.SourceSurface.Bounds).GetBoundsInt();

			// The generator is time-seeded by default. A positive Reseed replaces it with a fixed
			// seed, so the strand layout and every drift and split repeat exactly.
			Random r = new Random();
			
			if (mReseed > 0) r = new Random(mReseed);
			
			// The grid is indexed [x, y] in absolute surface coordinates and sized to the whole
			// source surface, so selection coordinates can be used directly. A new zeroed grid is
			// built on every call. Its codes are 1 for a strand centre, 3 for the body, 11 for the
			// left edge, 12 for the right edge and 13 for the shiny line.
			mGrid = new byte[srcArgs.Width, srcArgs.Height];
			
			int X, x, l, k, rx, ix;
			double gap, slot;
			int Left = selection.Left;
			int Right = selection.Right;
			int Top = selection.Top;
			int Bottom = selection.Bottom;
			int Width = selection.Width;
			
			// This is the spare width shared between strands. For a 400-pixel selection with the
			// defaults (Frequency 16, mWidth 3), gap = (400 - 48) / 16 = 22.
			gap = (double)(Width - mFrequency * mWidth) / mFrequency;
			// When the strands do not fit, gap is held at 1, so later slots run past the right
			// edge and the test below drops the strands that would start there.
			if (gap < 1) gap = 1;
			
			for (l = 0; l < mFrequency; ++l)
			{
				// Each strand gets a slot this many pixels wide. With the numbers above, slot is 25,
				// so strand 2 starts somewhere from Left+50 to Left+73.
				slot = gap + mWidth;
				
				// X is the slot's first column and x its last. Because x is one less than the next
				// slot's X, neighbouring slots never overlap.
				X = Left + (int)(l * slot);
				x = Left + (int)((l + 1) * slot) - 1;
				
				if (X < Left) X = Left;
				
				// A strand is started only if its whole body, mWidth cells to the right of the
				// centre, fits before the selection's right edge.
				if (X < Right - mWidth)
				{
					if (x > Right - mWidth) x = Right - mWidth;
					
					// Random.Next excludes its upper bound, so the centre lands anywhere from X to
					// x - 1.
					rx = r.Next(X, x);
					
					// Code 1 marks the strand centre, and only this code is followed down to the
					// next row.
					mGrid[rx, Top] = 1;
					
					for (k = 1; k <= mWidth; ++k)
					{
						ix = rx + k;
						// Cells past the selection's right edge are skipped, and another strand's
						// centre marker (code 1) is never overwritten, so crossing strands do not
						// cut each other's path.
						if (ix < selection.Right && mGrid[ix, Top] != 1)
						{
							mGrid[ix, Top] = 3;
							// With mWidth 3 and thickness 1, k = 1 stays 3, k = 2 becomes 13 if
							// the shiny line is on and 3 otherwise, and k = 3 becomes 12. With
							// thickness 2, k = 1 becomes 11 and k = 2 and 3 become 12.
							if (k < mThickness)
							{
								mGrid[ix, Top] = 11;							
							}
							else if (k == mWidth - mThickness && mShinyLine)
							{
							    mGrid[ix, Top] = 13;							    
							}
							else if (k > mWidth - mThickness)
							{
								mGrid[ix, Top] = 12;							
							}
						}
					}
				}
			}
			
			// Strands grow row by row. Each code-1 cell in the row above moves the centre to the
			// same column or one either side in this row, and the body is redrawn there.
			for (l = Top + 1; l < Bottom; ++l)
			{
				// The cancel check runs once per row. Returning here leaves mGrid only partly
				// drawn and skips the base call at the end.
				if (IsCancelRequested) return;
				for (x = Left; x < Right; ++x)
				{
					// Only centre markers propagate, and body and edge codes are ignored.
					if (mGrid[x, l - 1] == 1)
					{
						// Next(x - 1, x + 2) yields x - 1, x or x + 1. The result is then clamped
						// to the selection so the walk cannot leave it.
						rx = r.Next(x - 1, x + 2);
						if (rx < Left) rx = Left;
						if (rx > Right - 1) rx = Right - 1;
						mGrid[rx, l] = 1;
						for (k = 1; k <= mWidth; ++k)
						{
							ix = rx + k;
							// The body uses the same pattern and the same skip rules as on the top
							// row.
							if (ix < selection.Right && mGrid[ix, l] != 1)
							{
								mGrid[ix, l] = 3;
								if (k < mThickness)
								{
									mGrid[ix, l] = 11;							
								}
								else if (k == mWidth - mThickness && mShinyLine)
								{
								    mGrid[ix, l] = 13;							    
								}
								else if (k > mWidth - mThickness)
								{
									mGrid[ix, l] = 12;							
								}
							}
						}
						
						// A split needs a row below it inside the selection.
						if (l < Bottom - 1)
						{
							// With probability mChance, a second centre marker is placed
							// diagonally below the current cell, left or right with even odds. It
							// starts its own walk when the scan reaches the row after next.
							if (r.NextDouble() < mChance)
							{
								if (r.NextDouble() < 0.5)
								{
									// The bounds checks keep the new marker inside the selection.
									if (x + 1 < Right) mGrid[x + 1, l + 1] = 1;
								}
								else
								{
									if (x - 1 >= Left) mGrid[x - 1, l + 1] = 1;
								}
							}
						}						
					}
				}
			}

			// The base call runs only after the grid is complete.
			base.OnSetRenderInfo(newToken, dstArgs, srcArgs);
		}
		
		// Our effect's enumerated list of options/parameters' names
		public enum PropertyNames
		{
			  /// <summary>
			  /// These names serve both as keys in the property collection and in the token lookups
			  /// above, so each one must match.
			  /// </summary>
			  UsePrimaryAndSecondary, Frequency, Width, Thickness, Chance, Reseed, Blend, ShinyLine, Quality
		}
		
		#region Variables
		/// <summary>
		/// The vein code grid is built by OnSetRenderInfo and read by OnRender, and its value picks
		/// the blend for each pixel.
		/// </summary>
		private byte[,] mGrid;
		private bool mUsePrimaryAndSecondary;
		private int mFrequency;
		private int mWidth;
		private int mThickness;
		/// <summary>
		/// Holds the per-row split probability, from 0 to 1.
		/// </summary>
		private double mChance;
		private int mReseed;
		private byte mBlend;
		private bool mShinyLine;
		private int mQuality;
		#endregion
		
		// Do the actual work of rendering
		protected override void OnRender(Rectangle[] rois, int startIndex, int length)
		{
			// Both branches below replace these starting values.
			ColorBgra PrimaryColor = EnvironmentParameters.PrimaryColor;
			ColorBgra SecondaryColor = EnvironmentParameters.SecondaryColor;
			
			if (mUsePrimaryAndSecondary)
			{
				PrimaryColor = EnvironmentParameters.PrimaryColor;
				SecondaryColor = EnvironmentParameters.SecondaryColor;
			}
			else
			{
				PrimaryColor = ColorBgra.Black;
				SecondaryColor = ColorBgra.White;
			}
			
			ColorBgra sample = PrimaryColor;
			
			int qualityCount = 0, qualitySquared = 0;
			PointF[] qualityArray;
			
			// Builds mQuality² + 1 sample offsets with y running from 0 to 1. For mQuality 2 the
			// points are (0,0), (0.5,0.25), (0,0.5), (0.5,0.75) and (0,1).
			if (mQuality > 0)
			{
				qualitySquared = mQuality * mQuality;
				qualityCount = qualitySquared + 1;
				qualityArray = new PointF[qualityCount];
				for (var i = 0; i < qualityCount; ++i)
				{
					double x = (double)(i * mQuality) / qualitySquared;
					double y = (double)i / qualitySquared;
					
					// Keeps only the fractional part of x, so the points wrap across the square in
					// mQuality columns.
					x -= (int)x;
					
					qualityArray[i] = new PointF((float)x, (float)y);
				}
			}
			else
			{
				mQuality = 0;
				qualityArray = new PointF[0];
			}

			// The grid is read at the same absolute coordinates as the destination, so
			// OnSetRenderInfo must have built it for this surface first.
			foreach (Rectangle rect in rois)
			{
				
				for (int y = rect.Top; y < rect.Bottom; ++y)
				{
					if (IsCancelRequested) return;
					
					for (int x = rect.Left; x < rect.Right; ++x)
					{
						// Starts from the source pixel, which is written unchanged where the grid
						// holds 0 or where no sample touches a vein.
						sample = SrcArgs.Surface[x, y];
						
						if (mQuality <= 0)
						{
							byte code = mGrid[x, y];
							// Codes 1 and 11 take the full blend toward the primary colour, and
							// codes 2 and 12 take it toward the secondary colour.
							if (code == 1 || code == 11)
							{
								sample = ColorBgra.Blend(sample, PrimaryColor, mBlend);							
							}
							else if (code == 2 || code == 12)
							{
								sample = ColorBgra.Blend(sample, SecondaryColor, mBlend);
							}
							else if (code == 13)
							{
								// Blends at half strength toward each colour, then forces red,
								// green and blue to 255. The shiny line is therefore white and
								// keeps only the blended alpha.
								sample = ColorBgra.Blend(sample, PrimaryColor, (byte)(mBlend >> 1));
								sample = ColorBgra.Blend(sample, SecondaryColor, (byte)(mBlend >> 1));
								sample.R = 255;
								sample.G = 255;
								sample.B = 255;
							}
							else if (code == 3)
							{
								// Body cells take half-strength blends toward the primary colour
								// and then the secondary colour.
								sample = ColorBgra.Blend(sample, PrimaryColor, (byte)(mBlend >> 1));
								sample = ColorBgra.Blend(sample, SecondaryColor, (byte)(mBlend >> 1));
							}
							
							DstArgs.Surface[x, y] = sample;
						}
						else
						{
							// These hold the channel sums of the recoloured samples, with sc
							// counting the samples.
							int sb = 0, sg = 0, sr = 0, sa = 0, sc = 0;
							
							foreach (PointF p in qualityArray)
							{
								bool sampleOutside = false, neighbourOutside = false;
								
								// Adding 0.5 and truncating snaps each offset to a whole pixel.
								// For mQuality 2 the samples fall on (x,y), (x+1,y), (x,y+1),
								// (x+1,y+1) and (x,y+1) again.
								int yy = (int)(p.Y + y + 0.5);
								if (yy < 0 || yy >= SrcArgs.Height) sampleOutside = true;
								// sampleOutside marks a sample outside the surface. neighbourOutside
								// marks that one of its four neighbours would be, which skips the
								// neighbour test at the border.
								if ( (yy - 1) < 0 || (yy + 1) >= SrcArgs.Height) neighbourOutside = true;
								
								int xx = (int)(p.X + x + 0.5);
								if (xx < 0 || xx >= SrcArgs.Width) sampleOutside = true;
								if ( (xx - 1) < 0 || (xx + 1) >= SrcArgs.Width) neighbourOutside = true;
								
								// A sample off the surface keeps code 0 and is left out.
								byte code = 0;
								if (!sampleOutside) code = mGrid[xx, yy];
								
								// Sums the codes of the four neighbours. Any nonzero sum means the
								// sample touches a vein even when its own cell is empty.
								byte neighbourSum = 0;
								
								if (!neighbourOutside)
								{
									neighbourSum += mGrid[xx - 1, yy];
									neighbourSum += mGrid[xx + 1, yy];
									neighbourSum += mGrid[xx, yy - 1];
									neighbourSum += mGrid[xx, yy + 1];
								}
								
								if (!sampleOutside)
								{
									// Only samples on or beside a vein are recoloured and counted,
									// and the others do not enter the average.
									if (code > 0 || neighbourSum > 0)
									{
										// The coordinates are whole pixels, so this reads the
										// pixel at (xx, yy). A sample counted only because of its
										// neighbours has code 0 and is added unchanged.
										ColorBgra subSample = SrcArgs.Surface.GetBilinearSample(xx, yy);
										
										if (code == 1 || code == 11)
										{
											subSample = ColorBgra.Blend(subSample, PrimaryColor, mBlend);
										}
										else if (code == 2 || code == 12)
										{
											subSample = ColorBgra.Blend(subSample, SecondaryColor, mBlend);
										}
										else if (code == 13)
										{
											subSample = ColorBgra.Blend(subSample, PrimaryColor, (byte)(mBlend >> 1));
											subSample = ColorBgra.Blend(subSample, SecondaryColor, (byte)(mBlend >> 1));
											subSample.R = 255;
											subSample.G = 255;
											subSample.B = 255;
										}
										else if (code == 3)
										{
											subSample = ColorBgra.Blend(subSample, PrimaryColor, (byte)(mBlend >> 1));
											subSample = ColorBgra.Blend(subSample, SecondaryColor, (byte)(mBlend >> 1));
										}
										
										++sc;
										
										sb += subSample.B;
										sg += subSample.G;
										sr += subSample.R;
										sa += subSample.A;
									}
								}
							}
							
							// Takes the average of the counted samples with integer division. If
							// two of five samples are counted, each channel is their sum divided
							// by 2.
							if (sc > 0)
							{
								sample = ColorBgra.FromBgra((byte)(sb / sc), (byte)(sg / sc), (byte)(sr / sc), (byte)(sa / sc));
							}
							
							DstArgs.Surface[x, y] = sample;
						}
						
					} // for (int x = rect.Left; x < rect.Right; x++)
				} // for (int y = rect.Top; y < rect.Bottom; y++)
			} // foreach (Rectangle rect in rois)
			
			return;
		} // Render() method
	} // class
} // namespace
