// Stand-in for Paint.NET's effect API, namespace PaintDotNet.PropertySystem: not the host's
// code, only the members that the plug-in and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
	public class Property
	{
		private object value;

		public Property(object name, object defaultValue)
		{
			Name = name.ToString();
			DefaultValue = value = defaultValue;
		}

		public string Name { get; }
		public object DefaultValue { get; }

		public object Value
		{
			get { return value; }
			set
			{
				Validate(value);
				this.value = value;
			}
		}

		protected virtual void Validate(object newValue)
		{
		}
	}

	public sealed class BooleanProperty : Property
	{
		public BooleanProperty(object name, bool defaultValue)
			: base(name, defaultValue)
		{
		}

		public new bool Value => (bool)base.Value;
	}

	public sealed class Int32Property : Property
	{
		public Int32Property(object name, int defaultValue, int minValue, int maxValue)
			: base(name, defaultValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}

		public int MinValue { get; }
		public int MaxValue { get; }
		public new int Value => (int)base.Value;

		// Refuses a value outside the range.
		protected override void Validate(object newValue)
		{
			int value = (int)newValue;
			if (value < MinValue || value > MaxValue)
			{
				throw new ArgumentOutOfRangeException(Name, value, $"{Name} must be from {MinValue} to {MaxValue}.");
			}
		}
	}

	// Properties in the order given, looked up by name (an enum value's name serves).
	public sealed class PropertyCollection : IEnumerable<Property>
	{
		private readonly List<Property> properties;

		public PropertyCollection(IEnumerable<Property> properties)
		{
			this.properties = properties.ToList();
		}

		public Property this[object propertyName] => properties.Single(p => p.Name == propertyName.ToString());

		public IEnumerator<Property> GetEnumerator()
		{
			return properties.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
