/*
 * Edits a floating-point property through a drop-down track bar in a property grid. EditValue
 * first gathers the matching TitlePropertySpecDouble from the edited PropertyBag, or from every
 * bag when several objects are selected. It keeps those specs and the editor service in fields,
 * then opens the track bar. While the drop-down is open, the Scroll handler writes each new
 * position into all gathered specs, and the OK button closes the drop-down. Both fields are
 * cleared when EditValue ends, so the handlers only act during an edit.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.ComponentModel.Com2Interop;

using System.ComponentModel;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// TitleDoubleEditor a drop-down track bar to "select" a floating-point value.
    /// </summary>
    class TitleDoubleEditor : System.Drawing.Design.UITypeEditor
    {
        /// <summary>
        /// Returns the specs for the edited property name, or null when none of them is a
        /// TitlePropertySpecDouble. With a multi-selection, context.Instance is an array, and each
        /// element must be a PropertyBag or the foreach cast throws. A bag whose property is
        /// missing or has another spec type is skipped, so two selected bags with only one match
        /// give an array of length one.
        /// </summary>
        public TitlePropertySpecDouble [] FindPropertySpecDouble(ITypeDescriptorContext context)
        {
            System.Collections.ArrayList specs = new System.Collections.ArrayList();
            PropertyBag bag = context.Instance as PropertyBag;

            if (bag != null)
            {
                int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                if (index != -1 &&
                    bag.Properties[index] is TitlePropertySpecDouble)
                {
                    specs.Add(bag.Properties[index]);
                }
            }
            else if (context.Instance is Array)
            {
                foreach (PropertyBag bagTmp in (Array)context.Instance)
                {
                    int index = bagTmp.Properties.IndexOf(context.PropertyDescriptor.Name);
                    if (index != -1 &&
                        bagTmp.Properties[index] is TitlePropertySpecDouble)
                    {
                        specs.Add(bagTmp.Properties[index]);
                    }
                }
            }

            // Null, not an empty array, signals that nothing matched; EditValue checks for it.
            if (specs.Count == 0)
            {
                return null;
            }

            return (TitlePropertySpecDouble[])specs.ToArray(typeof(TitlePropertySpecDouble));
        }

        /// <summary>
        /// Handle value selection from the track bar.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                _propSpecs = FindPropertySpecDouble(context);

                _windowsFormsEditorService = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                if (_windowsFormsEditorService != null &&
                    _propSpecs != null && _propSpecs.Length != 0 )
                {
                    TrackBarExDouble track = new TrackBarExDouble();
                    track.BackColor = SystemColors.Control;

                    track.BeginInit();
                    // The range and the default come from the first spec only, so in a
                    // multi-selection the first object's limits apply to all of them.
                    track.Minimum = _propSpecs[0].Min;
                    track.Maximum = _propSpecs[0].Max;
                    track.Precision = 1;
                    track.EndInit();

                    if (value != null && value is Double)
                    {
                        track.Value = (Double)value;
                    }
                    else
                    {
                        // DefaultValue must hold a boxed Double; the unboxing cast throws for any
                        // other type.
                        track.Value = (Double)_propSpecs[0].DefaultValue;
                    }

                    track.buttonOk.Click += new EventHandler(buttonOk_Click);
                    track.Scroll += new EventHandler(track_Scroll);

                    // DropDownControl blocks until the drop-down closes. The track bar's value is
                    // read afterwards however it was closed, not only after the OK button.
                    _windowsFormsEditorService.DropDownControl(track);

                    value = track.Value;

                    track.buttonOk.Click -= new EventHandler(buttonOk_Click);
                    track.Scroll -= new EventHandler(track_Scroll);

                    track.Dispose();
                    _windowsFormsEditorService = null;
                    _propSpecs = null;
                }
            }

            return value;
        }

        /// <summary>
        /// Indicate we are a drop-down editor.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (_windowsFormsEditorService != null)
            {
                _windowsFormsEditorService.CloseDropDown();
            }
        }
        private void track_Scroll(object sender, EventArgs e)
        {
            TrackBarExDouble track = sender as TrackBarExDouble;
            if (track != null)
            {
                System.Object value = track.Value;

                foreach (TitlePropertySpecDouble propSpec in _propSpecs)
                {
                    // Writes straight into every selected spec while the user drags, so the
                    // objects change before EditValue returns its result.
                    propSpec.Value = value;
                }
            }
        }

        private System.Windows.Forms.Design.IWindowsFormsEditorService _windowsFormsEditorService = null;
        TitlePropertySpecDouble [] _propSpecs = null;
    }
}
