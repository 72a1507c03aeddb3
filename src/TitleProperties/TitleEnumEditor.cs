/*
 * Edits a TitleEnum property with a drop-down list box that holds the strings of its
 * TitlePropertySpecEnum, which it locates through TitleEnumConverter. EditValue stores the editor
 * service in a field, sizes the list box to its text, preselects the current index and opens the
 * drop-down. Selecting an item closes the drop-down, and the selected index becomes a new
 * TitleEnum. A font change recomputes the height for the new font. The service field is cleared
 * when EditValue ends.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.ComponentModel.Com2Interop;

using System.ComponentModel;
using ExtendedInterface.Windows.Forms;
using ExtendedInterface.Localization;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// TitleEnumEditor a drop-down list to "select".
    /// </summary>
    /// <remarks>
    /// TitleEnumEditor a drop-down list to "select" any valid value for
    /// an enumeration based on the given "EnumStringsAttribute" attribute 
    /// for the property being edited.
    /// </remarks>
    public class TitleEnumEditor : System.Drawing.Design.UITypeEditor
    {

        /// <summary>
        /// Given a context, will return the first EnumStringsAttribute it can find,
        /// or none if none are found.
        /// </summary>
        private EnumStringsAttribute FindEnumStringAttribute(ITypeDescriptorContext context)
        {
            // The attribute on the property descriptor wins. Only when it is absent and several
            // objects are selected does the search fall back to the attributes of the first bag's
            // spec.
            EnumStringsAttribute enumStringsAttribute =
                (EnumStringsAttribute)context.PropertyDescriptor.Attributes[typeof(EnumStringsAttribute)];

            if (enumStringsAttribute == null && context.Instance is Array)
            {
                PropertyBag bag = ((Array)context.Instance).GetValue(0) as PropertyBag;

                if (bag != null)
                {
                    int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);
                    if (index != -1)
                    {
                        foreach (Attribute attr in bag.Properties[index].Attributes)
                        {
                            if (attr is EnumStringsAttribute)
                            {
                                enumStringsAttribute = (EnumStringsAttribute)attr;
                                break;
                            }
                        }
                    }
                }
            }
            return enumStringsAttribute;
        }

        /// <summary>
        /// Handle value selection from the listbox.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                TitleEnumConverter converter = new TitleEnumConverter();
                TitlePropertySpecEnum propSpec = converter.FindPropertySpecEnum(context);

                _windowsFormsEditorService = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                if (_windowsFormsEditorService != null &&
                    propSpec != null )
                {
                    // Create a listbox and size it based on the list contents.
                    ListBox listBox = new ListBox();
                    listBox.BorderStyle = BorderStyle.None;
                    listBox.Sorted = false;

                    Graphics gr = listBox.CreateGraphics();
                    int maxWidth = 0;
                    int allHeight = 0;
                    // Width is the widest string and height is the sum of all string heights, each
                    // rounded up. For example, strings measuring 40.2 x 13.1 and 55.7 x 13.1 give
                    // a 56 x 28 list box.
                    foreach (string enumString in propSpec.Strings)
                    {
                        SizeF sz = gr.MeasureString(enumString, listBox.Font);
                        if (sz.Width > maxWidth)
                        {
                            maxWidth = (int)Math.Ceiling(sz.Width);
                        }
                        allHeight += (int)Math.Ceiling(sz.Height);
                    }
                    gr.Dispose();
                    listBox.Size = new Size(maxWidth, allHeight);

                    listBox.Items.AddRange(propSpec.Strings);

                    // A value that is not a TitleEnum leaves the list without a selection.
                    if (value != null && value is TitleEnum)
                    {
                        TitleEnum tlEnum = (TitleEnum)value;
                        listBox.SelectedIndex = tlEnum.Value;
                    }

                    // Attached only after the initial selection is set, so that preselecting does
                    // not call CloseDropDown before the list is even shown.
                    listBox.SelectedIndexChanged += new System.EventHandler(ListBox_SelectedIndexChanged);
                    listBox.FontChanged += new System.EventHandler(this.listBox_FontChanged);

                    // Blocks until the drop-down closes, either through a selection or because
                    // focus leaves it.
                    _windowsFormsEditorService.DropDownControl(listBox);

                    // With no selection the incoming value is returned unchanged. Otherwise a new
                    // TitleEnum is built, even if the preselected item was kept.
                    if (listBox.SelectedIndex != -1)
                    {
                        value = new TitleEnum(listBox.SelectedIndex, propSpec);
                    }

                    listBox.SelectedIndexChanged -= new System.EventHandler(ListBox_SelectedIndexChanged);
                    listBox.FontChanged -= new System.EventHandler(this.listBox_FontChanged);

                    listBox.Dispose();
                    _windowsFormsEditorService = null;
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


        /// <summary>
        /// If the user clicks an item in the drop-down list box, close
        /// the dropdown.
        /// </summary>
        private void ListBox_SelectedIndexChanged(object objSender, EventArgs eventArgs)
        {
            // A single click picks the value, because changing the selection closes the drop-down.
            if (_windowsFormsEditorService != null)
            {
                _windowsFormsEditorService.CloseDropDown();
            }
        }

        /// <summary>
        /// Non-null only while EditValue is showing the drop-down, which is when the handlers need
        /// it.
        /// </summary>
        private System.Windows.Forms.Design.IWindowsFormsEditorService _windowsFormsEditorService = null;

        private void listBox_FontChanged(object sender, EventArgs e)
        {
            ListBox listBox = sender as ListBox;

            if (listBox == null)
            {
                return;
            }
            Graphics gr = listBox.CreateGraphics();

            // Keeps the current width and recomputes only the height, as the sum of each item's
            // rounded-up height in the new font.
            int maxWidth = listBox.Width;
            int allHeight = 0;
            foreach (string enumString in listBox.Items)
            {
                SizeF sz = gr.MeasureString(enumString, listBox.Font);
                allHeight += (int)Math.Ceiling(sz.Height);
            }
            gr.Dispose();
            listBox.Size = new Size(maxWidth, allHeight);
        }
    }

}
