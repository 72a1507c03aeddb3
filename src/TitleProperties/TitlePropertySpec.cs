/*
 * Exposes properties described by MELVETROPropertyInfo records as property-grid PropertySpecs
 * whose values live in Region.Design and are reached by numeric index through get_Prop and
 * set_Prop. TitlePropertySpec.Create picks a subclass from the info's type code, and the static
 * type, editor and converter helpers supply the arguments of the base constructor call. Each
 * subclass converts between the stored form (boxed numbers, int arrays, strings) and CLR values,
 * and writes or reads one XML element per property with the value in a "value" attribute. Int32,
 * Int64 and Double values are range-checked on read and write. Deserialize assigns through
 * newValue, so a value equal to the current one never reaches set_Prop.
 */
using System;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Microsoft.Win32;
using LogotypeLib;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Base for every typed property. It holds the owning region and the index used with
    /// Region.Design, plus the flag bits from the info record that drive read-only, browsable,
    /// editor, merge and task behaviour. Subclasses supply Value, Serialize and Deserialize.
    /// </summary>
    public abstract class TitlePropertySpec : PropertySpec
    {
        private readonly TitleRegionBase _region;
        /// <summary>
        /// Index passed to Region.Design.get_Prop and set_Prop. Subclasses also compare it against
        /// common property indices (z-order, name) to choose special handling.
        /// </summary>
        private readonly int _index;
        public TitleRegionBase Region { get { return _region; } }
        public int Index { get { return _index; } }

        public abstract void Deserialize(XmlTextReader xmlRd);
        public abstract void Serialize(XmlWriter xmlWr, bool saveTask);
        public abstract object Value { get; set; }

        /// <summary>
        /// Copied from info.attributes in the constructor; every Boolean property below is a bit
        /// test on this field.
        /// </summary>
        private MELVETROPropertyFlags _flags=0;

        /// <summary>
        /// The base call resolves the CLR type, editor name and converter name from info.type
        /// before this body runs, so an unknown type code throws from a helper before any field is
        /// set.
        /// </summary>
        protected TitlePropertySpec(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(info.name, info.displayName, GetTypeFromMELVETROEnum(info.type), info.category, info.descr
                , info.defaultVal, GetUIEditor(info.type), GetTypeConverter(info.type))
        {
            this._region = region;
            this._index = info.index;

            this._flags = info.attributes;

            // Rebuilds Attributes with a MergablePropertyAttribute first, taken from the mergeable
            // flag, followed by whatever the base constructor left there. When Attributes is null,
            // only the merge attribute remains.
            ArrayList attList=new ArrayList();
            MergablePropertyAttribute mergableAtt = new MergablePropertyAttribute((_flags & MELVETROPropertyFlags.MELVETRO_PROP_MERGEABLE) != 0);
            attList.Add(mergableAtt);
            if (Attributes != null)
            {
                attList.AddRange(Attributes);
            }
            Attributes = (Attribute[])(attList.ToArray(typeof(Attribute)));
        }

        /// <summary>
        /// Attribute name under which every Serialize override writes its value;
        /// GetStrFromValueAttr and the string Deserialize read the same name back.
        /// </summary>
        public const string valueXMLAttrStr = "value";

        /// <summary>
        /// Checked by the GetEditor overrides, which return null when it is set, so the grid offers
        /// no custom UI editor.
        /// </summary>
        public bool NoEditor
        {
            get
            {
                return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_NO_EDITOR) != 0;
            }
        }

        /// <summary>
        /// A plain flag test that ignores design mode. The Deserialize overrides check it first, so
        /// a read-only property is skipped on load in every mode.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_READ_ONLY) != 0;
            }
        }

        /// <summary>
        /// In design mode only the read-only flag counts. Outside design mode the property is
        /// editable only when the read-only flag is clear and the no-design-edit flag is set. For
        /// example, outside design mode flags = 0 gives true, while flags = NO_DESIGN_EDIT alone
        /// gives false.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if (Region._designMode)
                    return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_READ_ONLY) != 0;
                else
                    return ((_flags & MELVETROPropertyFlags.MELVETRO_PROP_READ_ONLY) != 0) || ((_flags & MELVETROPropertyFlags.MELVETRO_PROP_NO_DESIGN_EDIT) == 0);
            }
        }

        /// <summary>
        /// With saveTask true, NeedSave and the geometry Serialize overrides drop every property
        /// whose task flag is clear.
        /// </summary>
        public virtual bool IsTask
        {
            get
            {
                return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_IS_TASK) != 0;
            }
        }

        public override bool IsBrowsable
        {
            get
            {
                // Design mode and run mode test different flags. In design mode the property is
                // hidden when the hide-in-design flag is set, and otherwise when the invisible flag
                // is set.
                if (Region._designMode)
                    return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_HIDE_IN_DESIGN) == 0;
                else
                    return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_INV_VISIBLE) == 0;
            }
        }

        /// <summary>
        /// Exposes the no-check-range flag to callers as a Boolean.
        /// </summary>
        public virtual bool DoNotCheckRange
        {
            get
            {
                return (_flags & MELVETROPropertyFlags.MELVETRO_PROP_NO_CHECK_RANGE) != 0;
            }
        }

        /// <summary>
        /// Decides whether Serialize writes anything. A task save skips non-task properties but
        /// writes task properties even when they equal the default. A normal save skips values
        /// equal to DefaultValue of the same runtime type. For example, with default 5 an int value
        /// of 5 is skipped when saveTask is false and written when saveTask is true. When
        /// DefaultValue is non-null, value is dereferenced, so callers pass a non-null value.
        /// </summary>
        protected bool NeedSave(object value, bool saveTask)
        {
            if (saveTask && !IsTask) return false;
            // 如果和默认值相同，则不需要序列化
            if (DefaultValue != null && DefaultValue.GetType() == value.GetType()
                && value.Equals(DefaultValue)
                && !saveTask) return false;
            return true;
        }

        /// <summary>
        /// Reads Value first, so a numeric subclass holding an out-of-range stored value throws
        /// here before any write. Equality also needs matching runtime types, so a boxed long 5
        /// against a stored int 5 counts as different and is set.
        /// </summary>
        protected bool NeedSet(object value)
        {
            object currentValue = Value;
            if (currentValue != null && currentValue.GetType() == value.GetType()
                && value.Equals(currentValue))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the attribute text as is, including an empty string. Only a missing attribute
        /// raises an XmlException, and that exception carries the reader's line and position for
        /// the error message.
        /// </summary>
        protected string GetStrFromValueAttr(XmlTextReader xmlRd)
        {
            string str = xmlRd[valueXMLAttrStr];
            if (str == null)
            {
                throw new XmlException(LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name
                    , "XMLAttributeIsMissing"
                    , valueXMLAttrStr, xmlRd.Name)
                    , null, xmlRd.LineNumber, xmlRd.LinePosition);
            }
            return str;
        }
        // 把属性值序列化到XmlWriter中
        public void Serialize(XmlWriter xmlWr)
        {
            Serialize(xmlWr, false);
        }

        /// <summary>
        /// Write-only helper used by Deserialize. It forwards to Value only when NeedSet reports a
        /// change, so reloading an unchanged value triggers no set_Prop call and none of the side
        /// effects in the setters (z-order bookkeeping, clip rebuild, unique naming).
        /// </summary>
        protected object newValue
        {
            set
            {
                if (NeedSet(value))
                    Value = value;
            }
        }

        /// <summary>
        /// Maps a type code to the CLR type shown in the grid. STRING and FILE_NAME both map to
        /// string; any code not listed throws.
        /// </summary>
        public static Type GetTypeFromMELVETROEnum(MELVETROKnownTypes t)
        {
            switch (t)
            {
                case MELVETROKnownTypes.MELVETRO_TYPE_INT32:
                    return typeof(int);
                case MELVETROKnownTypes.MELVETRO_TYPE_INT64:
                    return typeof(long);
                case MELVETROKnownTypes.MELVETRO_TYPE_DOUBLE:
                    return typeof(double);
                case MELVETROKnownTypes.MELVETRO_TYPE_STRING:
                case MELVETROKnownTypes.MELVETRO_TYPE_FILE_NAME:
                    return typeof(string);
                case MELVETROKnownTypes.MELVETRO_TYPE_RECT:
                    return typeof(Rectangle);
                case MELVETROKnownTypes.MELVETRO_TYPE_POINT:
                    return typeof(Point);
                case MELVETROKnownTypes.MELVETRO_TYPE_SIZE:
                    return typeof(Size);
                case MELVETROKnownTypes.MELVETRO_TYPE_COLOR:
                    return typeof(Color);
                case MELVETROKnownTypes.MELVETRO_TYPE_ENUM:
                    return typeof(TitleEnum);
                default:
                    throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
            }
        }

        /// <summary>
        /// Returns an assembly-qualified type name, not an instance. Only DOUBLE and FILE_NAME name
        /// an editor; every other listed code returns null, and an unknown code throws.
        /// </summary>
        public static string GetUIEditor(MELVETROKnownTypes t)
        {
            switch (t)
            {
                case MELVETROKnownTypes.MELVETRO_TYPE_INT32:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_INT64:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_DOUBLE:
                    return typeof(TitleDoubleEditor).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_STRING:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_RECT:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_POINT:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_SIZE:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_FILE_NAME:
                    return typeof(TitleFileNameEditor).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_COLOR:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_ENUM:
                    return null;
                default:
                    throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
            }
        }

        /// <summary>
        /// Returns assembly-qualified converter names for DOUBLE, POINT, SIZE and COLOR and null
        /// for the other listed codes. Double, Point and Size also override Converter with lazily
        /// built instances.
        /// </summary>
        public static string GetTypeConverter(MELVETROKnownTypes t)
        {
            switch (t)
            {
                case MELVETROKnownTypes.MELVETRO_TYPE_INT32:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_INT64:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_DOUBLE:
                    return typeof(TitleDoubleConverter).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_STRING:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_RECT:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_POINT:
                    return typeof(TitlePointConverter).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_SIZE:
                    return typeof(TitleSizeConverter).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_FILE_NAME:
                    return null;
                case MELVETROKnownTypes.MELVETRO_TYPE_COLOR:
                    return typeof(ColorConverter).AssemblyQualifiedName;
                case MELVETROKnownTypes.MELVETRO_TYPE_ENUM:
                    return null;
                default:
                    throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
            }
        }

        /// <summary>
        /// Factory that selects the subclass from info.type. Its cases match the codes accepted by
        /// the three helpers above, so any code that gets past the base constructor's helper calls
        /// has a case here.
        /// </summary>
        public static TitlePropertySpec Create(TitleRegionBase region, MELVETROPropertyInfo info)
        {
            switch (info.type)
            {
                case MELVETROKnownTypes.MELVETRO_TYPE_INT32:
                    return new TitlePropertySpecInt32(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_INT64:
                    return new TitlePropertySpecInt64(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_DOUBLE:
                    return new TitlePropertySpecDouble(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_STRING:
                    return new TitlePropertySpecString(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_RECT:
                    return new TitlePropertySpecRectangle(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_POINT:
                    return new TitlePropertySpecPoint(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_SIZE:
                    return new TitlePropertySpecSize(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_FILE_NAME:
                    return new TitlePropertySpecFileName(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_COLOR:
                    return new TitlePropertySpecColor(region, info);
                case MELVETROKnownTypes.MELVETRO_TYPE_ENUM:
                    return new TitlePropertySpecEnum(region, info);
                default:
                    throw new Exception(LocalizationManager.Inst.GetString(typeof(TitlePropertySpec), "UnknownType"));
            }
        }
    }

    /// <summary>
    /// Integer property with an inclusive [Min, Max] range taken from info.extra. Its z-order index
    /// also keeps the static ZOrderCollection in step.
    /// </summary>
    public class TitlePropertySpecInt32 : TitlePropertySpec
    {
        protected int _min;
        protected int _max;
        public int Min { get { return _min; } }
        public int Max { get { return _max; } }

        /// <summary>
        /// Created on first request and then reused for every later GetEditor call on this
        /// instance.
        /// </summary>
        TitleInt32Editor _editorObject = null;

        public TitlePropertySpecInt32(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
            // info.extra must be an int array of exactly two items, min then max. Any other type
            // fails the cast, and a different length throws InvalidCastException explicitly.
            int[] minMax = (int[])info.extra;
            if (minMax.Length != 2) throw new System.InvalidCastException();
            this._min = minMax[0];
            this._max = minMax[1];
        }
        /// <summary>
        /// Serves an editor only for the UITypeEditor base type and only when NoEditor is clear;
        /// every other request gets null.
        /// </summary>
        public override object GetEditor(Type editorBaseType)
        {
            if (NoEditor) return null;
            if (editorBaseType.Equals(typeof(UITypeEditor)))
            {
                if (_editorObject == null)
                {
                    _editorObject = new TitleInt32Editor();
                }
                return _editorObject;
            }
            return null;
        }
        public override object Value
        {
            get
            {
                int ret = (int)Region.Design.get_Prop(Index);
                // Bounds are inclusive. With min 0 and max 100, a stored 101 makes every read
                // throw, which also breaks Serialize and NeedSet for this property.
                if (ret > _max || ret < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, ret,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, ret, this._min, this._max));
                }
                return ret;
            }
            set
            {
                int intval = (int)value;
                // Rejects the value before anything is changed, so a failed range check leaves
                // both the design and ZOrderCollection untouched.
                if (intval > _max || intval < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, value,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, value, this._min, this._max));
                }
                // For the z-order index, ZOrderCollection is a static map from z-order value to
                // region that is shared across regions. A value of 0 means the region has no
                // entry.
                if (Index == (int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_ZORDER)
                {
                    // Preview is switched off for the duration of the update, and the finally
                    // block restores the saved value on success and on failure.
                    bool savedPreview = Region.Preview;
                    Region.Preview = false;
                    try
                    {
                        int oldIntVal = (int)Region.Design.get_Prop(Index);
                        if (intval != 0)
                        {
                            // Example: moving from 3 to 7. If another region already holds 7, this
                            // throws and names that region. Otherwise the entry for 3 is removed
                            // and 7 is mapped to this region. When the old and new values are
                            // equal, the map is left as it is.
                            if (oldIntVal != intval)
                            {
                                if (TitleRegionBase.ZOrderCollection.Contains(value))
                                {
                                    TitleRegionBase conflictetTitle = (TitleRegionBase)TitleRegionBase.ZOrderCollection[value];
                                    string msg = LocalizationManager.Inst.Format(typeof(TitlePropertySpec)
                                        , "InvalidZOrderProperty"
                                        , Environment.NewLine, value, conflictetTitle.Name);
                                    throw new ArgumentException(msg, DisplayName);
                                }
                                if (oldIntVal != 0)
                                {
                                    TitleRegionBase.ZOrderCollection.Remove(oldIntVal);
                                }
                                TitleRegionBase.ZOrderCollection.Add(value, Region);
                            }
                        }
                        else
                        {
                            // Setting 0 only releases the region's previous z-order entry; nothing
                            // new is added.
                            if (oldIntVal != 0)
                            {
                                TitleRegionBase.ZOrderCollection.Remove(oldIntVal);
                            }
                        }
                        // If the design rejects the write, the map is restored: the new entry is
                        // removed (when non-zero) and the old one is re-added (when non-zero), and
                        // the exception is rethrown.
                        try
                        {
                            Region.Design.set_Prop(Index, value);
                        }
                        catch
                        {
                            if (intval != 0)
                            {
                                TitleRegionBase.ZOrderCollection.Remove(value);
                            }
                            if (oldIntVal != 0)
                            {
                                TitleRegionBase.ZOrderCollection.Add(oldIntVal, Region);
                            }
                            throw;
                        }
                    }
                    finally
                    {
                        Region.Preview = savedPreview;
                    }
                }
                else
                    Region.Design.set_Prop(Index, value);
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            // Reading Value applies the range check, so an out-of-range stored value throws here
            // instead of being written.
            int intval = (int)Value;
            if (!NeedSave(intval, saveTask)) return;
            // The property description goes out as an XML comment just before the element.
            xmlWr.WriteComment(Description);

            // EncodeName escapes characters not allowed in XML names. For example, a name "Font
            // Size" with value 12 gives <Font_x0020_Size value="12" />, and XmlConvert formats the
            // number culture-independently.
            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(intval));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            // XmlConvert.ToInt32 throws on non-numeric or overflowing text. The range check runs
            // later, in the setter reached through newValue.
            newValue = XmlConvert.ToInt32(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// Same scheme as the Int32 property using 64-bit values, but with no cached editor, no Min and
    /// Max accessors, and no z-order handling.
    /// </summary>
    public class TitlePropertySpecInt64 : TitlePropertySpec
    {
        protected long _min;
        protected long _max;

        public TitlePropertySpecInt64(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
            // info.extra must be a long array of exactly two items, min then max.
            long[] minMax = (long[])info.extra;
            if (minMax.Length != 2) throw new System.InvalidCastException();
            this._min = minMax[0];
            this._max = minMax[1];
        }
        public override object Value
        {
            get
            {
                long ret = (long)Region.Design.get_Prop(Index);
                if (ret > _max || ret < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, ret,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, ret, this._min, this._max));
                }
                return ret;
            }
            set
            {
                // Unboxing with (long) needs a boxed long; a boxed int throws InvalidCastException
                // before the range test.
                if((long)value > _max || (long)value < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, value,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, value, this._min, this._max));
                }
                Region.Design.set_Prop(Index, value);
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            long longval = (long)Value;
            if (!NeedSave(longval, saveTask)) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(longval));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            newValue = XmlConvert.ToInt64(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// Double property with an inclusive range. It has its own cached converter and editor,
    /// matching the names GetTypeConverter and GetUIEditor return for DOUBLE.
    /// </summary>
    public class TitlePropertySpecDouble : TitlePropertySpec
    {
        protected double _min;
        protected double _max;
        public double Min { get { return _min; } }
        public double Max { get { return _max; } }

        TitleDoubleEditor _editorObject = null;
        TypeConverter _converterObject = null;

        public TitlePropertySpecDouble(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
            double[] minMax = (double[])info.extra;
            if (minMax.Length != 2) throw new System.InvalidCastException();
            this._min = minMax[0];
            this._max = minMax[1];
        }

        /// <summary>
        /// Built once per instance on first access and returned on every later access.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (_converterObject == null)
                {
                    _converterObject = new TitleDoubleConverter();
                }
                return _converterObject;
            }
        }

        public override object GetEditor(Type editorBaseType)
        {
            if (NoEditor) return null;
            if (editorBaseType.Equals(typeof(UITypeEditor)))
            {
                if (_editorObject == null)
                {
                    _editorObject = new TitleDoubleEditor();
                }
                return _editorObject;
            }
            return null;
        }
        public override object Value
        {
            get
            {
                double ret = (double)Region.Design.get_Prop(Index);
                // NaN compares false against both bounds, so a stored NaN passes this check.
                if (ret > _max || ret < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, ret,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, ret, this._min, this._max));
                }
                return ret;
            }
            set
            {
                // Like the getter, this comparison does not reject NaN. The value must be a boxed
                // double, or the unboxing cast throws.
                if ((double)value > _max || (double)value < _min)
                {
                    throw new ArgumentOutOfRangeException(DisplayName, value,
                        LocalizationManager.Inst.FormatP(typeof(TitlePropertySpec), Region.Design.name,
                        "InvalidRange", Environment.NewLine
                        , DisplayName, value, this._min, this._max));
                }
                Region.Design.set_Prop(Index, value);
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            double doubleVal = (double)Value;
            if (!NeedSave(doubleVal, saveTask)) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            xmlWr.WriteAttributeString(valueXMLAttrStr, XmlConvert.ToString(doubleVal));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            newValue = XmlConvert.ToDouble(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// Rectangle property stored in the design as an int array of x, y, width and height. It has no
    /// range check and no default comparison when saving.
    /// </summary>
    public class TitlePropertySpecRectangle : TitlePropertySpec
    {
        public TitlePropertySpecRectangle(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
        }

        public override object Value
        {
            get
            {
                int[] xywh = (int[])Region.Design.get_Prop(Index);
                // Any stored array whose length is not 4 is rejected with InvalidCastException
                // instead of being partly read.
                if (xywh.Length != 4) throw new System.InvalidCastException();
                return new Rectangle(xywh[0], xywh[1], xywh[2], xywh[3]);
            }
            set
            {
                // Converts the Rectangle back to the four-int layout the getter expects, in the
                // same x, y, width, height order.
                int[] xywh = new int[4];
                Rectangle ret = (Rectangle)value;
                xywh[0] = ret.X;
                xywh[1] = ret.Y;
                xywh[2] = ret.Width;
                xywh[3] = ret.Height;
                Region.Design.set_Prop(Index, xywh);
                // Runs after set_Prop, so the region rebuilds its clip rectangles from the newly
                // stored geometry.
                Region.BuildClipRects();
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            //rect not need to check if equal to default value
            if (saveTask && !IsTask) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            RectangleConverter con = new RectangleConverter();
            // The invariant form separates fields with a comma and a space; for example
            // Rectangle(10, 20, 300, 40) is written as "10, 20, 300, 40".
            xmlWr.WriteAttributeString(valueXMLAttrStr, con.ConvertToInvariantString(Value));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            RectangleConverter con = new RectangleConverter();
            // Text that RectangleConverter cannot parse makes it throw, and a missing value
            // attribute raises an XmlException.
            newValue = con.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// Point property stored as a two-int array of x then y. It is saved without a default
    /// comparison and can be loaded from either X/Y attributes or the value attribute.
    /// </summary>
    public class TitlePropertySpecPoint : TitlePropertySpec
    {
        TypeConverter _converterObject = null;
        public TitlePropertySpecPoint(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
        }
        public override TypeConverter Converter
        {
            get
            {
                if (_converterObject == null)
                {
                    _converterObject = new TitlePointConverter();
                }
                return _converterObject;
            }
        }

        public override object Value
        {
            get
            {
                int[] ret = (int[])Region.Design.get_Prop(Index);
                // Only a two-item array is accepted; any other length throws InvalidCastException.
                if (ret.Length != 2) throw new System.InvalidCastException();
                return new Point(ret[0], ret[1]);
            }
            set
            {
                int[] xy = new int[2];
                Point ret = (Point)value;
                xy[0] = ret.X;
                xy[1] = ret.Y;
                Region.Design.set_Prop(Index, xy);
                // Like the other geometry setters, it rebuilds clip rectangles after storing the
                // new point.
                Region.BuildClipRects();
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            //point not need to check if equal to default value
            if (saveTask && !IsTask) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            PointConverter con = new PointConverter();
            xmlWr.WriteAttributeString(valueXMLAttrStr
                , con.ConvertToInvariantString(Value));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            PointConverter con = new PointConverter();
            // Separate X and Y attributes take priority. For example, <Pos X="5" Y="7" /> loads
            // Point(5, 7). If either attribute is missing or empty, the value attribute is used
            // instead, and it must then be present.
            if (xmlRd["X"] != null && xmlRd["X"] != String.Empty
                && xmlRd["Y"] != null && xmlRd["Y"] != String.Empty)
            {
                newValue=new Point(XmlConvert.ToInt32(xmlRd["X"])
                    , XmlConvert.ToInt32(xmlRd["Y"]));
                return;
            }
            newValue = con.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// Size property stored as a two-int array of width then height. It follows the same scheme as
    /// the Point property.
    /// </summary>
    public class TitlePropertySpecSize : TitlePropertySpec
    {
        TypeConverter _converterObject = null;
        public TitlePropertySpecSize(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
        }
        public override TypeConverter Converter
        {
            get
            {
                if (_converterObject == null)
                {
                    _converterObject = new TitleSizeConverter();
                }
                return _converterObject;
            }
        }

        public override object Value
        {
            get
            {
                // Only a two-item array is accepted; any other length throws InvalidCastException.
                int[] ret = (int[])Region.Design.get_Prop(Index);
                if (ret.Length != 2) throw new System.InvalidCastException();
                return new Size(ret[0], ret[1]);
            }
            set
            {
                int[] wh = new int[2];
                Size ret = (Size)value;
                wh[0] = ret.Width;
                wh[1] = ret.Height;
                Region.Design.set_Prop(Index, wh);
                // Rebuilds clip rectangles after storing, as the other geometry setters do.
                Region.BuildClipRects();
            }
        }

        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            //size not need to check if equal to default value
            if (saveTask && !IsTask) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            SizeConverter con = new SizeConverter();
            xmlWr.WriteAttributeString(valueXMLAttrStr, 
                con.ConvertToInvariantString(Value));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            // Width and Height attributes are used only when both are non-empty. Otherwise parsing
            // falls back to the value attribute, for example "640, 480".
            if (xmlRd["Width"] != null && xmlRd["Width"] != String.Empty
                && xmlRd["Height"] != null && xmlRd["Height"] != String.Empty)
            {
                newValue=new Size(XmlConvert.ToInt32(xmlRd["Width"])
                    , XmlConvert.ToInt32(xmlRd["Height"]));
                return;
            }
            SizeConverter con=new SizeConverter();
            newValue=con.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
        }
    }

    /// <summary>
    /// String property passed to the design as is, except that the common name property is made
    /// unique within the region before it is stored.
    /// </summary>
    public class TitlePropertySpecString : TitlePropertySpec
    {
        public TitlePropertySpecString(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
        }
        public override object Value
        {
            get
            {
                // Returns the stored object without a cast, so the type of the result depends
                // entirely on what the design returns.
                return Region.Design.get_Prop(Index);
            }
            set
            {
                //ensure not overwirte others with the same name
                if (Index == (int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_NAME)
                {
                    // GetUniqueName may return a different string, so the stored name can differ
                    // from the name that was assigned.
                    value = Region.GetUniqueName((string)value);
                }
                Region.Design.set_Prop(Index, value);
            }
        }
        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            string val = (string)Value;
            // A string equal to the default is skipped on a normal save. An empty string that
            // differs from the default is written as value="".
            if (!NeedSave(val, saveTask)) return;
            xmlWr.WriteComment(Description);

            xmlWr.WriteStartElement(XmlConvert.EncodeName(Name));
            // WriteAttributeString escapes special characters, so any text can be written safely
            // in the attribute.
            xmlWr.WriteAttributeString(valueXMLAttrStr, val);
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (ReadOnly) return;
            // Unlike the other types, a missing value attribute does not throw here; it loads as
            // an empty string.
            string val = xmlRd[valueXMLAttrStr];
            newValue = val == null ? String.Empty : val;
        }
    }

    // Summary:
    //     Specifies the file filter to use in the System.Windows.Forms.OpenFileDialog
    //     and System.Windows.Forms.SaveFileDialog for configure an object's File property.
    [AttributeUsage(AttributeTargets.All)]
    public class TitleFileNameFilterAttribute : Attribute
    {
        /// <summary>
        /// Filter text exactly as passed to the constructor; Filter returns it unchanged.
        /// </summary>
        string _filter;
        // Summary:
        //     Gets the file filter.
        //
        // Returns:
        //     The filter that specifies the available file types.
        public string Filter
        {
            get { return _filter; }
        }
        /// <summary>
        /// Stores the filter string without parsing or validating its pattern syntax.
        /// </summary>
        public TitleFileNameFilterAttribute(string filter)
        {
            _filter = filter;
        }
    }
}
