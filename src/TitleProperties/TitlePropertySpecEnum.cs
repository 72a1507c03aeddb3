/*
 * Models enumeration properties whose choices are a list of display strings. TitleEnum pairs an
 * index with the spec that owns the strings and refuses indices outside the list.
 * TitlePropertySpecEnum takes the strings from the property info, stores the plain index in the
 * design, and hands out TitleEnum values so that TitleEnumConverter and TitleEnumEditor can show
 * and parse the strings. XML stores the index, not the string.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.ComponentModel;

using ExtendedInterface.Localization;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
    public class EnumStringsAttribute : Attribute
    {
        string [] strings;
        public string [] Strings
        {
            get
            {
                return strings;
            }
        }

        public EnumStringsAttribute(string[] strings)
        {
            this.strings = strings;
        }
    }

    [TypeConverter(typeof(PritaRo.TitleProperties.TitleEnumConverter))]
    class TitleEnum
    {
        /// <summary>
        /// Index into _propSpec.Strings, kept between 0 and Strings.Length - 1 by the Value setter.
        /// </summary>
        int _value;
        TitlePropertySpecEnum _propSpec;
        [BrowsableAttribute(false)]
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // With three strings, 3 or -1 throws an ArgumentOutOfRangeException whose
                // localized message names the range 0 to 2.
                if (value < 0 ||
                    value >= _propSpec.Strings.Length)
                {
                    string msgFormat = LocalizationManager.Inst.FormatP(
                        typeof(TitlePropertySpec),
                        _propSpec.Region.Design.name, "InvalidRange",
                        Environment.NewLine, _propSpec.DisplayName, value,
                        0, _propSpec.Strings.Length - 1);
                    throw new
                        ArgumentOutOfRangeException(_propSpec.DisplayName, value, msgFormat);
                }

                _value = value;
            }
        }

        public TitleEnum(int val, TitlePropertySpecEnum propSpec)
        {
            if (propSpec == null)
            {
                throw new ArgumentNullException("propSpec");
            }
            // An empty list would leave no valid index, so it is rejected before the range check
            // in Value.
            if (propSpec.Strings.Length == 0)
            {
                throw new ArgumentOutOfRangeException("propSpec");
            }
            _propSpec = propSpec;

            Value = val;
        }

        public TitleEnum(TitleEnum copy)
            : this(copy._value, copy._propSpec)
        {
        }

        public override bool Equals(object obj)
        {
            TitleEnum val = obj as TitleEnum;
            // Two TitleEnums are equal when their specs share a name and a string count and their
            // indices match, even if the spec objects differ.
            if (val == null ||
                val._propSpec.Strings.Length != this._propSpec.Strings.Length ||
                val._propSpec.Name != this._propSpec.Name)
            {
                return false;
            }
            return ( this._value == val._value );
        }

        public override int GetHashCode()
        {
            // Hashes the index only, which stays consistent with Equals because equal values share
            // an index.
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return _propSpec.Strings[_value];
        }
        
    }

    /// <summary>
    /// Title Enum [PS] 
    /// </summary>
    public class TitlePropertySpecEnum : TitlePropertySpec
    {
        EnumStringsAttribute _stringsAttr;
        public string [] Strings
        {
            get
            {
                return _stringsAttr.Strings;
            }
        }
        TypeConverter _converterObject = null;

        public TitlePropertySpecEnum(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {

            // info.extra must hold a string array; a null list and an empty list both throw with
            // the same localized message.
            string[] strings = (string[])info.extra;
            string msgFormat = LocalizationManager.Inst.FormatP(
                typeof(TitlePropertySpec),
                Region.Design.name, "InvalidEnumList",
                info.displayName);

            if (strings == null)
            {
                throw new
                    ArgumentNullException(this.DisplayName, msgFormat);
            }

            if (strings.Length <= 0)
            {
                throw new
                    ArgumentException(msgFormat, this.DisplayName);
            }

            _stringsAttr = new EnumStringsAttribute(strings);

            ArrayList newAttributes = new ArrayList();
            newAttributes.Add(_stringsAttr);

            // Copying TitleEnum's class attributes carries its TypeConverterAttribute onto the
            // property. They are placed after EnumStringsAttribute and before any existing
            // attributes.
            object[] enumAttributes = typeof (TitleEnum).GetCustomAttributes(false);
            foreach( Attribute attr in enumAttributes )
            {
                newAttributes.Add(attr);
                    
            }
            if (this.Attributes != null)
            {
                newAttributes.AddRange(this.Attributes);
            }
            this.Attributes = (Attribute[])newAttributes.ToArray(typeof(Attribute));

            // DefaultValue must already hold a boxed int index; it is replaced here by a
            // range-checked TitleEnum.
            this.DefaultValue = new TitleEnum((int)DefaultValue, this);
        }

        public override TypeConverter Converter
        {
            get
            {
                // Created once per spec and then reused.
                if (_converterObject == null)
                {
                    _converterObject = new TitleEnumConverter();
                }
                return _converterObject;
            }
        }

        public override object Value
        {
            get
            {
                int val = (int)(Region.Design.get_Prop(Index));
                // A stored index outside the list makes this getter throw through the TitleEnum
                // range check.
                return new TitleEnum(val, this);
            }
            set
            {
                int val = 0;
                // A TitleEnum gives its index, a string is looked up in Strings, and any other
                // value leaves val at 0, which writes the first entry. With Strings {"Off","On"},
                // "On" gives 1, while "Maybe" runs val up to 2 and throws.
                if (value is TitleEnum)
                {
                    TitleEnum enumVal = (TitleEnum)value;
                    val = enumVal.Value;
                }
                else if (value is string)
                {
                    string strVal = (string)value;

                    while (val < Strings.Length &&
                        Strings[val] != strVal)
                    {
                        ++val;
                    }
                    if (val >= Strings.Length)
                    {
                        string msgFormat = LocalizationManager.Inst.FormatP(
                            typeof(TitlePropertySpec),
                            Region.Design.name, "InvalidRange",
                            Environment.NewLine, this.DisplayName, value,
                            0, Strings.Length - 1);
                        throw new
                            ArgumentOutOfRangeException(this.DisplayName, val, msgFormat);
                    }
                }
                Region.Design.set_Prop(Index, val);
            }
        }

        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            // Whether to write depends on the integer index, which is also the value that gets
            // stored.
            int val = ((TitleEnum)Value).Value;

            if (!NeedSave(val, saveTask))
                return;

            xmlWr.WriteComment(Description);
            xmlWr.WriteStartElement(XmlConvert.EncodeName(this.Name));
            xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(val));
            xmlWr.WriteEndElement();
        }

        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (this.ReadOnly)
                return;

            Int32 val = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));

            // In this branch the index is written to the design straight away when NeedSet
            // approves, without building a TitleEnum, and an ArgumentException from the design is
            // reported as out of range. Otherwise the value passes through the TitleEnum range
            // check into newValue.
            if (DoNotCheckRange)
            {
                try
                {
                    object oldVal = Region.Design.get_Prop(Index);

                    if (NeedSet(oldVal))
                        Region.Design.set_Prop(Index, val);
                }
                catch (ArgumentException)
                {
                    string msgFormat = LocalizationManager.Inst.FormatP(
                        typeof(TitlePropertySpec),
                        Region.Design.name, "InvalidRange",
                        Environment.NewLine, this.DisplayName, val,
                        0, Strings.Length - 1);
                    throw new
                        ArgumentOutOfRangeException(this.DisplayName, val, msgFormat);
                }
            }
            else
            {
                this.newValue = new TitleEnum(val, this);
            }
        }

    }
}
