/*
 * Handles file-name properties. It attaches a filter attribute for TitleFileNameEditor, supplies
 * that editor, and reads and writes the path in XML relative to the directory of a destination
 * file shared by all instances. Deserialize turns rootless paths back into full ones, asks the
 * user what to do while the file is missing, and then stores the result in newValue. While
 * Deserialize runs, the IsDeserialization flag makes the Value setter rethrow COM errors instead
 * of showing a warning.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using LogotypeLib;
using System.ComponentModel;
using System.Drawing.Design;

using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    public class TitlePropertySpecFileName : TitlePropertySpec
    {
        string _filter;

        /// <summary>
        /// Static, so every file-name property in the process resolves paths against the same
        /// destination. The setter turns null into an empty string, which switches relative paths
        /// off.
        /// </summary>
        private static string s_destinationFileName = "";

        public static string DestinationFileName
        {
            get
            {
                return s_destinationFileName;
            }
            set
            {
                if (value == null )
                {
                    value = "";
                }
                s_destinationFileName = value;
            }
        }
        
        private bool IsDeserialization = false;

        private TitleFileNameEditor _editorObject = null;

        public TitlePropertySpecFileName(TitleRegionBase region, MELVETROPropertyInfo info)
            : base(region, info)
        {
            // info.extra is taken as the dialog filter string and wrapped in the attribute that
            // TitleFileNameEditor reads, placed ahead of any existing attributes.
            _filter = (string)info.extra;

            System.Collections.ArrayList newAttributes = new System.Collections.ArrayList();
            newAttributes.Add(new TitleFileNameFilterAttribute(_filter));

            if (this.Attributes != null)
            {
                newAttributes.AddRange(this.Attributes);
            }
            this.Attributes = (Attribute[])newAttributes.ToArray(typeof(Attribute));
        }

        public override object GetEditor(Type editorBaseType)
        {
            if (NoEditor)
            {
                return null;
            }
            // Only UITypeEditor requests get an editor, with one instance cached per spec;
            // NoEditor suppresses it.
            if (editorBaseType.Equals(typeof(UITypeEditor)))
            {
                if (_editorObject == null)
                {
                    _editorObject = new TitleFileNameEditor();
                }
                return _editorObject;
            }
            return null;
        }

        public override object Value
        {
            get
            {
                return Region.Design.get_Prop(Index);
            }
            set
            {
                try
                {
                    Region.Design.set_Prop(Index, value);
                }
                catch (System.Runtime.InteropServices.COMException exc)
                {
                    if (IsDeserialization)
                    {
                        // Too late to tell the user
                        throw;
                    }
                    else if (DialogResult.No == WarningBox.Show(exc, Region.Design.name))
                    {
                        // Answering No clears the path to an empty string. Any other answer
                        // swallows the error without a further write.
                        Region.Design.set_Prop(Index, "");
                    }
                }
            }
        }

        public override void Serialize(XmlWriter xmlWr, bool saveTask)
        {
            string fileName = Value.ToString();
            if (fileName == null)
            {
                fileName = String.Empty;
            }

            // When only tasks are saved, non-task properties are skipped; outside that mode, an
            // empty path is not written at all.
            if (saveTask && !IsTask)
            {
                return;
            }

            if ((fileName == String.Empty) &&
                (!saveTask))
            {
                return;
            }

            xmlWr.WriteComment(Description);
            xmlWr.WriteStartElement(XmlConvert.EncodeName(this.Name));
            // Paths under the destination's directory are written relative to it: destination
            // C:\proj\out.xml and file C:\proj\img\a.png give img\a.png. A path elsewhere, or any
            // path when no destination is set, is written as it is.
            if (DestinationFileName != String.Empty)
            {
                string path = Path.GetDirectoryName(DestinationFileName);
                path += Path.DirectorySeparatorChar;

                if (fileName.StartsWith(path))
                {
                    fileName = fileName.Remove(0, path.Length);
                }
            }
            xmlWr.WriteAttributeString(valueXMLAttrStr, fileName);
            xmlWr.WriteEndElement();
        }

        public override void Deserialize(XmlTextReader xmlRd)
        {
            if (this.ReadOnly)
                return;

            this.IsDeserialization = true;
            try
            {
                string str = xmlRd[valueXMLAttrStr];
                if (str == null)
                {
                    str = String.Empty;
                }

                // The reverse of Serialize: a path without a root, such as img\a.png, is prefixed
                // with the destination's directory, giving C:\proj\img\a.png for destination
                // C:\proj\out.xml. Rooted paths are kept as they are.
                if (str != String.Empty &&
                    DestinationFileName != String.Empty)
                {
                    string root = Path.GetPathRoot(str);

                    if (root == null ||
                        root == String.Empty)
                    {
                        string path = Path.GetDirectoryName(DestinationFileName);
                        path += Path.DirectorySeparatorChar;

                        str = path + str;
                    }

                }

                // check file existance
                if (str != String.Empty)
                {
                    bool haveResult = false;

                    // Loops until the file exists or the user gives up; the default button of the
                    // message box is Ignore.
                    while (!haveResult)
                    {
                        if (File.Exists(str))
                        {
                            haveResult = true;
                        }
                        else
                        {
                            string msg =
                                LocalizationManager.Inst.Format(
                                typeof(TitlePropertySpec),
                                "FileNotExistEx",
                                Environment.NewLine,
                                str);

                            string caption =
                                LocalizationManager.Inst.Format(
                                typeof(TitlePropertySpec),
                                "FileNamePropertyCaption",
                                Region.Design.name,
                                this.DisplayName);

                            DialogResult result = MessageBox.Show(
                                msg, caption,
                                MessageBoxButtons.AbortRetryIgnore,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button3,
                                MessageBoxOptions.DefaultDesktopOnly);

                            switch (result)
                            {
                                // Retry lets the user pick a replacement, starting at the path's
                                // root. If that dialog is cancelled, the old path stays and the
                                // message appears again on the next pass.
                                case DialogResult.Retry:
                                    {
                                        OpenFileDialog dlg = new OpenFileDialog();
                                        dlg.CheckFileExists = true;
                                        dlg.DereferenceLinks = true;
                                        dlg.FileName = str;
                                        dlg.Filter = _filter;
                                        dlg.InitialDirectory = Path.GetPathRoot(str);
                                        if (dlg.ShowDialog() == DialogResult.OK)
                                        {
                                            str = dlg.FileName;
                                        }
                                        dlg.Dispose();
                                    }
                                    break;
                                case DialogResult.Ignore:
                                    // Ignore accepts an empty path in place of the missing file.
                                    str = String.Empty;
                                    haveResult = true;
                                    break;
                                case DialogResult.Abort:
                                case DialogResult.None:
                                case DialogResult.Cancel:
                                case DialogResult.No:
                                case DialogResult.OK:
                                case DialogResult.Yes:
                                default:
                                    // Abort, and any other result, stops the load with a
                                    // ProcessedException that wraps a FileNotFoundException for
                                    // the path.
                                    throw new ProcessedException(new FileNotFoundException(null, str));
                            }
                        }
                    }
                }

                this.newValue = str;
            }
            finally
            {
                // Reset in finally so that later edits through the grid get the warning box again,
                // even after a failed load.
                this.IsDeserialization = false;
            }
        }
    }
}
