/*
 * Converts between strings and TitleEnum values for the property grid, using the string list of
 * the TitlePropertySpecEnum found in the edited PropertyBag. ConvertFrom maps a string to its
 * index in that list, and GetStandardValues offers one TitleEnum per string as an exclusive pick
 * list.
 */
using System;
using System.Globalization;
using System.Collections;
using System.ComponentModel;

using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Converts TitleEnum values to and from the strings of
    /// their TitlePropertySpecEnum.
    /// </summary>
    public class TitleEnumConverter : TypeConverter
    {
        /// <summary>
        /// With a multi-selection only the first array element is consulted, so its string list
        /// serves all objects, and the array must not be empty. Returns null when no bag is found,
        /// when the name is absent, or when the spec is not a TitlePropertySpecEnum.
        /// </summary>
        public TitlePropertySpecEnum FindPropertySpecEnum(ITypeDescriptorContext context)
        {
            PropertyBag bag = context.Instance as PropertyBag;

            if (bag == null && context.Instance is Array)
            {
                bag = ((Array)context.Instance).GetValue( 0 ) as PropertyBag;
            }

            if (bag != null)
            {
                int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                if (index != -1)
                {
                    return bag.Properties[index] as TitlePropertySpecEnum ;
                }
            }

            return null;
        }

        public override bool IsValid(ITypeDescriptorContext typeDescriptorContext, object value)
        {
            // Only TitleEnum instances count as valid; a string that would convert does not.
            if (value is TitleEnum)
                return true;

            return false;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo info, object value)
        {
            if (value is string && context != null)
            {
                try
                {
                    TitlePropertySpecEnum propSpec = FindPropertySpecEnum(context);

                    if (propSpec != null)
                    {
                        string val = value as string;
                        // The match is exact and case-sensitive: with Strings
                        // {"Left","Center","Right"}, "Center" gives TitleEnum(1, spec), while
                        // "center" matches nothing.
                        for (int i = 0; i < propSpec.Strings.Length; ++i)
                        {
                            if (propSpec.Strings[i] == val)
                            {
                                return new TitleEnum(i, propSpec);
                            }
                        }
                    }
                }
                catch
                {
                }
                // Reached when nothing matches, when no spec is found, or when an exception is
                // swallowed above, so every failure surfaces as the same localized
                // ArgumentException.
                throw new ArgumentException(
                    LocalizationManager.Inst.GetString(
                    typeof(TitlePropertySpec), "InvalidValue"));
            }

            return base.ConvertFrom(context, info, value);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            TitlePropertySpecEnum propSpec = FindPropertySpecEnum(context);

            if (propSpec != null)
            {
                ArrayList enumValues = new ArrayList();

                for (int i = 0; i < propSpec.Strings.Length; ++i)
                {
                    // Indices follow the order of Strings, so the pick list shows the strings in
                    // their declared order through TitleEnum.ToString.
                    enumValues.Add(new TitleEnum(i, propSpec));
                }

                return new StandardValuesCollection(enumValues);
            }
            return base.GetStandardValues(context);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
