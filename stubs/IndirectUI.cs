// Stand-in for Paint.NET's effect API, namespace PaintDotNet.IndirectUI: not the host's code,
// only the members that the plug-in and the example host call.
using System.Collections.Generic;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
	public enum ControlInfoPropertyNames
	{
		DisplayName, Description, WindowTitle, WindowHelpContentType, WindowHelpContent
	}

	public enum WindowHelpContentType
	{
		PlainText
	}

	// The options dialog: one control per property, holding its control values. A control's
	// display name starts as its property's name and its description empty.
	public sealed class ControlInfo
	{
		private readonly Dictionary<string, Dictionary<ControlInfoPropertyNames, object>> controls =
			new Dictionary<string, Dictionary<ControlInfoPropertyNames, object>>();

		internal ControlInfo(PropertyCollection props)
		{
			foreach (Property property in props)
			{
				controls[property.Name] = new Dictionary<ControlInfoPropertyNames, object>
				{
					{ ControlInfoPropertyNames.DisplayName, property.Name },
					{ ControlInfoPropertyNames.Description, string.Empty }
				};
			}
		}

		public object GetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlValueName)
		{
			return controls[propertyName.ToString()][controlValueName];
		}

		public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlValueName, object value)
		{
			controls[propertyName.ToString()][controlValueName] = value;
		}
	}
}
