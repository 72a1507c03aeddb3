/*
 * Runs the property editors, type converters, the double track bar and the warning box of
 * PritaRo.TitleProperties without a visible grid. EditContext takes the grid's place: it carries
 * the edited bag or bags and a property descriptor, and it hands each drop-down control to a test
 * delegate that inspects and moves it. Each test gets a new project with one object holding two
 * StandInTitler.CLSID regions, made by Helpers.NewObject and disposed afterwards. Dialogs are
 * answered through Helpers.Answer, and the tests check the list it returns, which holds one
 * "caption|text" string for each dialog shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LogotypeLib;
using PritaRo.Example;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
	/// <summary>
	/// What a PropertyGrid hands an editor: the edited bag or bags and property, and the drop-down
	/// service, which here passes the control to DropDown.
	/// </summary>
	class EditContext : ITypeDescriptorContext, IWindowsFormsEditorService
	{
		public object Instance { get; set; }
		public PropertyDescriptor PropertyDescriptor { get; set; }
		public IContainer Container { get { return null; } }
		/// <summary>
		/// Called synchronously from DropDownControl, so the delegate reads and moves the control
		/// while the editor's EditValue is still running, as it would while a drop-down is open.
		/// </summary>
		public Action<Control> DropDown;
		/// <summary>
		/// Counts CloseDropDown calls; the enum test expects exactly one after a pick.
		/// </summary>
		public int Closed;

		public EditContext(object instance, TitleRegionBase region, string name)
		{
			Instance = instance;
			// The descriptor is always looked up by name on the given region's bag, even when
			// Instance holds an array of several bags.
			PropertyDescriptor = TypeDescriptor.GetProperties(region.Properties)[name];
		}

		public void OnComponentChanged() { }
		public bool OnComponentChanging() { return true; }
		/// <summary>
		/// Only the editor service is offered; a request for any other service gets null.
		/// </summary>
		public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
		public void CloseDropDown() { Closed++; }
		public void DropDownControl(Control control) { DropDown(control); }
		public DialogResult ShowDialog(Form dialog) { return dialog.ShowDialog(); }
	}

	public class EditorTests : IDisposable
	{
		readonly TitleProject project = new TitleProject();
		readonly TitleObject obj;

		public EditorTests()
		{
			obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID);
		}

		public void Dispose()
		{
			project.Dispose();
		}

		/// <summary>
		/// Returns the first TrackBar among the control's direct children, or null when there is
		/// none; grandchildren are not searched.
		/// </summary>
		static TrackBar Track(Control control)
		{
			foreach (Control child in control.Controls)
				if (child is TrackBar)
					return (TrackBar)child;
			return null;
		}

		/// <summary>
		/// Setting Value raises ValueChanged but not Scroll, so the protected OnScroll is invoked
		/// by reflection to act like a user drag.
		/// </summary>
		static void Scroll(TrackBar track, int value)
		{
			track.Value = value;
			typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(track, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Asks the spec for its UITypeEditor and runs it with the context as both the
		/// ITypeDescriptorContext and the IServiceProvider.
		/// </summary>
		static object Edit(TitlePropertySpec spec, EditContext context, object value)
		{
			return ((UITypeEditor)spec.GetEditor(typeof(UITypeEditor))).EditValue(context, context, value);
		}

		[Fact]
		public void Int32EditorScrollWritesEverySelectedSpec()
		{
			// Instance is an array holding both regions' bags, as for a two-region selection.
			// Scrolling to 70 must then write both specs, not only the one whose descriptor is
			// used.
			EditContext context = new EditContext(new object[] { obj[0].Properties, obj[1].Properties }, obj[0], "Opacity");
			context.DropDown = delegate(Control control)
			{
				TrackBar track = Track(control);
				Assert.Equal(0, track.Minimum);
				Assert.Equal(100, track.Maximum);
				// The track opens at 40, the value passed to Edit, inside Opacity's range of 0 to
				// 100.
				Assert.Equal(40, track.Value);
				Scroll(track, 70);
			};
			Assert.Equal(70, Edit(Helpers.Spec(obj[0], "Opacity"), context, 40));
			Assert.Equal(70, Helpers.Spec(obj[0], "Opacity").Value);
			Assert.Equal(70, Helpers.Spec(obj[1], "Opacity").Value);
		}

		[Fact]
		public void DoubleEditorShowsTenthsOfTheRange()
		{
			EditContext context = new EditContext(obj[0].Properties, obj[0], "Speed");
			context.DropDown = delegate(Control control)
			{
				TrackBar track = Track(control);
				Assert.Equal(100, track.Maximum);
				// Speed's track counts tenths: Maximum 100 stands for 10.0. Although the value
				// passed in is not a double, the track opens at 10, that is 1.0. Scrolling to 25
				// gives 25 / 10 = 2.5, which is both returned and stored in the spec.
				Assert.Equal(10, track.Value);
				Scroll(track, 25);
			};
			Assert.Equal(2.5, Edit(Helpers.Spec(obj[0], "Speed"), context, "not a double"));
			Assert.Equal(2.5, Helpers.Spec(obj[0], "Speed").Value);
		}

		[Fact]
		public void EnumEditorListsTheStringsAndReturnsTheChoice()
		{
			EditContext context = new EditContext(obj[0].Properties, obj[0], "Align");
			context.DropDown = delegate(Control control)
			{
				// The enum drop-down is the ListBox itself. It lists the spec's strings with the
				// current value selected; choosing index 2 must return Right and close the
				// drop-down once.
				ListBox list = (ListBox)control;
				object[] items = new object[list.Items.Count];
				list.Items.CopyTo(items, 0);
				Assert.Equal(new object[] { "Left", "Center", "Right" }, items);
				Assert.Equal(0, list.SelectedIndex);
				list.SelectedIndex = 2;
			};
			object value = new TitleEnumEditor().EditValue(context, context, Helpers.Spec(obj[0], "Align").Value);
			Assert.Equal("Right", value.ToString());
			Assert.Equal(1, context.Closed);
		}

		[Fact]
		public void FileNameEditorOpensADialogWithTheFilter()
		{
			EditContext context = new EditContext(obj[0].Properties, obj[0], "FileName");
			object value = null;
			// This editor shows one dialog instead of a drop-down. A control on it must carry the
			// filter label, and Cancel must leave the value passed in, a.txt, unchanged.
			List<string> seen = Helpers.Answer(() => value = Edit(Helpers.Spec(obj[0], "FileName"), context, "a.txt"),
				delegate(Form form)
				{
					List<string> texts = new List<string>();
					foreach (Control control in form.Controls)
						texts.Add(control.Text);
					Assert.Contains("Frame lists (*.txt)", texts);
					form.DialogResult = DialogResult.Cancel;
				});
			Assert.Single(seen);
			Assert.Equal("a.txt", value);
		}

		[Fact]
		public void ConvertersReadCurrentAndInvariantTextAndWriteInvariant()
		{
			TitlePropertySpec speed = Helpers.Spec(obj[0], "Speed");
			TitlePropertySpec offset = Helpers.Spec(obj[0], "ShadowOffset");
			TitlePropertySpec size = Helpers.Spec(obj[0], "TextureSize");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator and a semicolon as its list separator.
			// The converters must read both that text and invariant text, and must always write
			// invariant text.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(2.5, speed.Converter.ConvertFrom("2,5"));
				Assert.Equal(2.5, speed.Converter.ConvertFrom("2.5"));
				Assert.Equal("2.5", speed.Converter.ConvertToString(2.5));
				Assert.Equal(new Point(3, 4), offset.Converter.ConvertFrom("3; 4"));
				Assert.Equal(new Point(3, 4), offset.Converter.ConvertFrom("3, 4"));
				Assert.Equal("3, 4", offset.Converter.ConvertToString(new Point(3, 4)));
				Assert.Equal(new Size(5, 6), size.Converter.ConvertFrom("5; 6"));
				Assert.Equal(new Size(5, 6), size.Converter.ConvertFrom("5, 6"));
				Assert.Equal("5, 6", size.Converter.ConvertToString(new Size(5, 6)));
				// Text that is not a number must raise ArgumentException.
				Assert.Throws<ArgumentException>(() => speed.Converter.ConvertFrom("x"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void EnumConverterUsesTheSpecStrings()
		{
			TypeConverter converter = Helpers.Spec(obj[0], "Align").Converter;
			// Instance is a one-element array, the shape a grid uses for a selection. A string
			// outside the spec's list is refused with a fixed message, and
			// GetStandardValuesExclusive keeps the choice to the listed strings.
			EditContext context = new EditContext(new object[] { obj[0].Properties }, obj[0], "Align");
			Assert.Equal("Right", converter.ConvertFrom(context, null, "Right").ToString());
			Assert.Equal("The value is not valid.", Assert.Throws<ArgumentException>(() => converter.ConvertFrom(context, null, "Middle")).Message);
			List<string> values = new List<string>();
			foreach (object value in converter.GetStandardValues(context))
				values.Add(value.ToString());
			Assert.Equal(new[] { "Left", "Center", "Right" }, values);
			Assert.True(converter.GetStandardValuesExclusive(context));
		}

		[Fact]
		public void TrackBarClampsAtEndInitAndRefusesOutOfRange()
		{
			using (TrackBarExDouble bar = new TrackBarExDouble())
			{
				// A new bar maps Value 5 to track 50, a factor of 10.
				bar.Value = 5;
				Assert.Equal(50, Track(bar).Value);
				// Between BeginInit and EndInit the settings are not checked against each other:
				// Value 3 lies above Maximum 2 and is only clamped, to 2, at EndInit.
				bar.BeginInit();
				bar.Minimum = -1;
				bar.Maximum = 2;
				bar.Precision = 2;
				bar.Value = 3;
				bar.EndInit();
				Assert.Equal(2, bar.Value);
				// Precision 2 scales by 100, so the range -1 to 2 becomes -100 to 200, and 1.234
				// becomes 1.23 with track 123.
				Assert.Equal(-100, Track(bar).Minimum);
				Assert.Equal(200, Track(bar).Maximum);
				bar.Value = 1.234;
				Assert.Equal(1.23, bar.Value);
				Assert.Equal(123, Track(bar).Value);
				// Outside init, a Value over Maximum throws ArgumentOutOfRangeException and a
				// Minimum over Maximum throws ArgumentException; in both cases Value stays 1.23.
				Assert.Throws<ArgumentOutOfRangeException>(() => bar.Value = 2.5);
				Assert.Throws<ArgumentException>(() => bar.Minimum = 3);
				Assert.Equal(1.23, bar.Value);
			}
		}

		[Fact]
		public void WarningBoxAsksYesNoOnlyForTheWarningCode()
		{
			string buttons = null;
			Action<Form> yes = delegate(Form form)
			{
				// Reset on every dialog, so the second check sees only the second box's buttons.
				buttons = "";
				foreach (Control control in form.Controls)
					if (control is Button)
						buttons += control.Text + " ";
				form.DialogResult = DialogResult.Yes;
			};
			DialogResult result = DialogResult.None;
			// HWarningResult as the COM error code gives a Yes/No box whose text ends with the
			// question "Go on loading?". E_FAIL gives an OK-only box without that line.
			List<string> seen = Helpers.Answer(() => result = WarningBox.Show(new COMException("boom", unchecked((int)WarningBox.HWarningResult)), "R1"), yes);
			Assert.Equal("Properties of R1|A property could not be loaded." + Environment.NewLine + "boom" + Environment.NewLine + "Go on loading?", Assert.Single(seen));
			Assert.Equal(DialogResult.Yes, result);
			Assert.Equal("Yes No ", buttons);

			seen = Helpers.Answer(() => WarningBox.Show(new COMException("boom", unchecked((int)WarningBox.E_FAIL)), "R1"), yes);
			Assert.Equal("Properties of R1|A property could not be loaded." + Environment.NewLine + "boom", Assert.Single(seen));
			Assert.Equal("OK ", buttons);
		}
	}
}
