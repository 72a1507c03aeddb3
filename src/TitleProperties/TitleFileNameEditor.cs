/*
 * Opens a file dialog for properties that carry a TitleFileNameFilterAttribute, using its filter
 * and the current path. Returns the chosen path, or the original value when the dialog is
 * cancelled.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    class TitleFileNameEditor : System.Drawing.Design.UITypeEditor
    {
        /// <summary>
        /// Created on the first edit and reused for later ones.
        /// </summary>
        protected OpenFileDialog openFileDialog;
        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            if (context != null && provider != null)
            {
                TitleFileNameFilterAttribute fileNameAttr = (TitleFileNameFilterAttribute)context.PropertyDescriptor.Attributes[typeof(TitleFileNameFilterAttribute)];
                // Without the attribute no dialog opens and the value comes back unchanged.
                if (fileNameAttr != null)
                {
                    if (openFileDialog == null)
                    {
                        openFileDialog = new OpenFileDialog();
                    }
                    openFileDialog.Filter = fileNameAttr.Filter;
                    if (value is string)
                    {
                        openFileDialog.FileName = (string) value;
                    }
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        value = openFileDialog.FileName;
                    }
                }
            }
            return value;
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // A read-only property gets no edit button.
            if (context != null && context.PropertyDescriptor.IsReadOnly)
            {
                return UITypeEditorEditStyle.None;
            }
            return UITypeEditorEditStyle.Modal;
        }
    }
}
