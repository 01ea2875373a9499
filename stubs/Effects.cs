// Stand-in for Paint.NET's effect API, namespace PaintDotNet.Effects: not the host's code, only
// the members that the plug-in calls and those that the host calls to use an effect.
using System;
using System.Drawing;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
	[Flags]
	public enum EffectFlags
	{
		None = 0, Configurable = 1
	}

	// What the host tells an effect of the image: the palette's colours, the source and the
	// selection.
	public sealed class EffectEnvironmentParameters
	{
		private readonly Rectangle? selection;

		public EffectEnvironmentParameters(ColorBgra primaryColor, ColorBgra secondaryColor, Surface sourceSurface, Rectangle? selection)
		{
			PrimaryColor = primaryColor;
			SecondaryColor = secondaryColor;
			SourceSurface = sourceSurface;
			this.selection = selection;
		}

		public ColorBgra PrimaryColor { get; }
		public ColorBgra SecondaryColor { get; }
		public Surface SourceSurface { get; }

		// The selection within boundingRect; all of boundingRect where none is set.
		public PdnRegion GetSelection(Rectangle boundingRect)
		{
			return new PdnRegion(selection.HasValue ? Rectangle.Intersect(selection.Value, boundingRect) : boundingRect);
		}
	}

	// The option values chosen in the dialog.
	public sealed class PropertyBasedEffectConfigToken
	{
		private readonly PropertyCollection properties;

		public PropertyBasedEffectConfigToken(PropertyCollection properties)
		{
			this.properties = properties;
		}

		public T GetProperty<T>(object propertyName) where T : Property
		{
			return (T)properties[propertyName];
		}
	}

	public abstract class PropertyBasedEffect
	{
		protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectFlags effectFlags)
		{
			Name = name;
			Image = image;
			SubMenuName = subMenuName;
			EffectFlags = effectFlags;
		}

		public string Name { get; }
		public Image Image { get; }
		public string SubMenuName { get; }
		public EffectFlags EffectFlags { get; }
		public EffectEnvironmentParameters EnvironmentParameters { get; set; }
		protected RenderArgs SrcArgs { get; private set; }
		protected RenderArgs DstArgs { get; private set; }

		// The example host never cancels a render.
		protected bool IsCancelRequested => false;

		// The host's side: what it calls to build the dialog and to render.
		public PropertyCollection CreatePropertyCollection()
		{
			return OnCreatePropertyCollection();
		}

		public ControlInfo CreateConfigUI(PropertyCollection props)
		{
			return OnCreateConfigUI(props);
		}

		// The dialog window's title, help content type and help text, as the effect sets them.
		public PropertyCollection CreateWindowProperties()
		{
			PropertyCollection props = new PropertyCollection(new[]
			{
				new Property(ControlInfoPropertyNames.WindowTitle, Name),
				new Property(ControlInfoPropertyNames.WindowHelpContentType, WindowHelpContentType.PlainText),
				new Property(ControlInfoPropertyNames.WindowHelpContent, string.Empty)
			});
			OnCustomizeConfigUIWindowProperties(props);
			return props;
		}

		public void SetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
		{
			DstArgs = dstArgs;
			SrcArgs = srcArgs;
			OnSetRenderInfo(token, dstArgs, srcArgs);
		}

		public void Render(Rectangle[] rois, int startIndex, int length)
		{
			OnRender(rois, startIndex, length);
		}

		protected static ControlInfo CreateDefaultConfigUI(PropertyCollection props)
		{
			return new ControlInfo(props);
		}

		protected abstract PropertyCollection OnCreatePropertyCollection();
		protected abstract ControlInfo OnCreateConfigUI(PropertyCollection props);
		protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);

		protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
		{
		}

		protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
		{
		}
	}
}
