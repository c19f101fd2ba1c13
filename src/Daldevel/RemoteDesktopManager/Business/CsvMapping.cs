/*
 * Describes how one column of a CSV row is copied into a named property. The column is taken by
 * index, passed through an optional formatter and then assigned by reflection.
 */
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CsvMapping
	{
		private readonly FormatValueHandler onFormatValue;
		private readonly string propertyName;
		private readonly int valueIndex;

		public CsvMapping(string propertyName, int valueIndex, FormatValueHandler onFormatValue)
		{
			this.propertyName = propertyName;
			this.valueIndex = valueIndex;
			if (onFormatValue != null)
			{
				this.onFormatValue += onFormatValue;
			}
		}

		public CsvMapping(string propertyName, int valueIndex)
			: this(propertyName, valueIndex, null)
		{
		}

		#region Properties

		public FormatValueHandler OnFormatValue => onFormatValue;

		public string PropertyName => propertyName;

		public int ValueIndex => valueIndex;

		#endregion

		public void Apply(object obj, string value)
		{
			System.Type type = obj.GetType();

			object formattedValue;
			if (OnFormatValue != null)
			{
				// The formatter receives the raw text and the property name, and may return any
				// object.
				formattedValue = OnFormatValue(value, PropertyName);
			}
			else
			{
				formattedValue = value;
			}

			// The property is looked up on the runtime type. A missing property is silently
			// skipped, but a value that is not assignable to the property's type makes SetValue
			// throw.
			PropertyInfo propertyInfo = type.GetProperty(PropertyName);
			if (propertyInfo != null)
			{
				propertyInfo.SetValue(obj, formattedValue, null);
			}
		}
	}
}
