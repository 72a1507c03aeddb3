/*
 * Exposes a color property whose stored value is an integer ARGB, converting it to and from Color.
 * It reads and writes the value in XML as an invariant color string.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using LogotypeLib;
using System.ComponentModel;
using System.Drawing;

using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    public class TitlePropertySpecColor : TitlePropertySpec
    {
        public TitlePropertySpecColor(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
        }
        public override object Value
        {
            get
            {
                return Color.FromArgb((int)Region.Design.get_Prop(Index));
            }
            set
            {
                // The value must be a Color; the unboxing cast throws otherwise.
                Region.Design.set_Prop(Index, ((Color)value).ToArgb());
            }
        }

        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            // When only task properties are saved, non-task ones are skipped.
            if (saveTask &&
                (!this.IsTask))
            {
                return;
            }

            xmlWr.WriteComment(Description);
            xmlWr.WriteStartElement(XmlConvert.EncodeName(this.Name));

            ColorConverter converter = new ColorConverter();
            xmlWr.WriteAttributeString(valueXMLAttrStr, converter.ConvertToInvariantString(this.Value));
            xmlWr.WriteEndElement();
        }
        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (this.ReadOnly)
                return;

            ColorConverter converter = new ColorConverter();
            // The parsed color goes to newValue rather than the design, and read-only properties
            // are left alone.
            this.newValue = converter.ConvertFromInvariantString(GetStrFromValueAttr(xmlRd));
        }
    }
}
