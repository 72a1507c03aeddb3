/*
 * Edits an integer property through the same drop-down track bar control used for doubles, with
 * its precision set to zero. EditValue gathers the matching TitlePropertySpecInt32 from the edited
 * PropertyBag or from each selected bag, and keeps them and the editor service in fields before
 * opening the track bar. While the drop-down is open, Scroll writes each position into every
 * gathered spec, and OK closes it. The fields are reset at the end of EditValue, so the handlers
 * act only during an edit.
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
    /// TitleInt32Editor a drop-down track bar to "select" an integer value.
    /// </summary>
    class TitleInt32Editor : System.Drawing.Design.UITypeEditor
    {
        /// <summary>
        /// Collects one spec per bag whose property of the edited name is a TitlePropertySpecInt32,
        /// and returns null, not an empty array, when there is none. In a multi-selection each
        /// array element must be a PropertyBag, or the foreach cast throws.
        /// </summary>
        public TitlePropertySpecInt32 [] FindPropertySpecInt32(ITypeDescriptorContext context)
        {
            System.Collections.ArrayList specs = new System.Collections.ArrayList();
            PropertyBag bag = context.Instance as PropertyBag;

            if (bag != null)
            {
                int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                if (index != -1 &&
                    bag.Properties[index] is TitlePropertySpecInt32)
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
                        bagTmp.Properties[index] is TitlePropertySpecInt32)
                    {
                        specs.Add(bagTmp.Properties[index]);
                    }
                }
            }

            if (specs.Count == 0)
            {
                return null;
            }

            return (TitlePropertySpecInt32[])specs.ToArray(typeof(TitlePropertySpecInt32));
        }

        /// <summary>
        /// Handle value selection from the track bar.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                _propSpecs = FindPropertySpecInt32(context);

                _windowsFormsEditorService = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                if (_windowsFormsEditorService != null &&
                    _propSpecs != null && _propSpecs.Length != 0 )
                {
                    TrackBarExDouble track = new TrackBarExDouble();
                    track.BackColor = SystemColors.Control;

                    track.BeginInit();
                    track.Precision = 0;
                    // The first spec supplies the range and, below, the default, so the first
                    // selected object's limits govern the whole selection.
                    track.Minimum = _propSpecs[0].Min;
                    track.Maximum = _propSpecs[0].Max;
                    track.EndInit();

                    if (value != null && value is Int32)
                    {
                        track.Value = (Int32)value;
                    }
                    else
                    {
                        // DefaultValue must hold a boxed Int32 for this unboxing cast to succeed.
                        track.Value = (Int32)_propSpecs[0].DefaultValue;
                    }

                    track.buttonOk.Click += new EventHandler(buttonOk_Click);
                    track.Scroll += new EventHandler(track_Scroll);

                    // Blocks until the drop-down closes. The position is then taken whether or not
                    // OK was pressed.
                    _windowsFormsEditorService.DropDownControl(track);

                    // Boxed as an Int32 so that the property grid receives the property's own
                    // type.
                    value = (Int32)track.Value;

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
                // Each drag step is written to all selected specs as an Int32, before EditValue
                // returns.
                System.Object value = (Int32)track.Value;

                foreach (TitlePropertySpecInt32 propSpec in _propSpecs)
                {
                    propSpec.Value = value;
                }
            }
        }

        private System.Windows.Forms.Design.IWindowsFormsEditorService _windowsFormsEditorService = null;
        TitlePropertySpecInt32 [] _propSpecs = null;
    }
}
