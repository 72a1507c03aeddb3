/*
 * Wraps the framework DoubleConverter so that numbers read in either the current culture or the
 * invariant culture are accepted, while values are always written in the invariant culture.
 * Reading tries the current culture, then invariant, then the caller's culture, and only that last
 * attempt's exception reaches the caller.
 */
using System;
using System.Globalization;
using System.ComponentModel;

namespace PritaRo.TitleProperties
{
	// Summary:
	//     TitleDoubleConverter TypeConverter
	internal class TitleDoubleConverter : TypeConverter
	{
		private DoubleConverter converter = new DoubleConverter();
		#region implementation of TypeConverter

		/// <summary>
		/// Capability checks go straight to the inner converter.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return converter.CanConvertTo(context, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return converter.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
		{
			try
			{
				// The one-argument overload parses with the current culture and no context.
				return converter.ConvertFrom(value);
			}
			catch (System.Exception)
			{
				try
				{
					return converter.ConvertFrom(context, CultureInfo.InvariantCulture, value);
				}
				catch (System.Exception){}
			}
			// Reached only when both earlier attempts threw.
			return converter.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The culture argument is ignored, so text written on one machine reads back through
			// the invariant fallback on any other.
			return converter.ConvertTo(context, CultureInfo.InvariantCulture, value, destinationType);
		}
		#endregion
	}
}
