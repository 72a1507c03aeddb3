/*
 * Works on single TitlePropertySpec objects of one region: setting and reading values with their
 * range checks, writing them as XML fragments, and reading them back from element attributes.
 * Serialize writes one spec into a string; Deserialize wraps attributes in an element named after
 * the spec and moves the reader onto it before the spec reads. Dispose resets the static
 * TitlePropertySpecFileName.DestinationFileName, which other tests and Program.Main also set, so a
 * folder set in one test does not carry over into later ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LogotypeLib;
using PritaRo.Example;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
	public class PropertySpecTests : IDisposable
	{
		readonly TitleProject project = new TitleProject();
		readonly TitleRegionBase region;

		public PropertySpecTests()
		{
			region = Helpers.NewObject(project, StandInTitler.CLSID)[0];
		}

		public void Dispose()
		{
			project.Dispose();
			TitlePropertySpecFileName.DestinationFileName = "";
		}

		TitlePropertySpec Spec(string name)
		{
			return Helpers.Spec(region, name);
		}

		static string Serialize(TitlePropertySpec spec, bool saveTask)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			// Fragment level lets a spec write a comment and an element with no root element, or
			// nothing at all.
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
				spec.Serialize(writer, saveTask);
			return sb.ToString();
		}

		static void Deserialize(TitlePropertySpec spec, string attributes)
		{
			XmlTextReader reader = new XmlTextReader(new StringReader("<" + spec.Name + " " + attributes + "/>"));
			// One Read moves the reader onto the element, where the spec starts reading.
			reader.Read();
			spec.Deserialize(reader);
		}

		[Fact]
		public void ValuesKeepTheirKindAndRange()
		{
			Spec("Rect").Value = new Rectangle(1, 2, 30, 40);
			Assert.Equal(new Rectangle(1, 2, 30, 40), Spec("Rect").Value);
			// Rect writes through to region.Rect, and Name to region.Name.
			Assert.Equal(new Rectangle(1, 2, 30, 40), region.Rect);
			Spec("ShadowOffset").Value = new Point(-3, 4);
			Assert.Equal(new Point(-3, 4), Spec("ShadowOffset").Value);
			Spec("TextureSize").Value = new Size(8, 9);
			Assert.Equal(new Size(8, 9), Spec("TextureSize").Value);
			Spec("TextColor").Value = Color.Red;
			Assert.Equal(Color.Red.ToArgb(), ((Color)Spec("TextColor").Value).ToArgb());
			Spec("Align").Value = "Right";
			Assert.Equal("Right", Spec("Align").Value.ToString());
			Spec("Name").Value = "Caption";
			Assert.Equal("Caption", region.Name);

			// Each kind is checked in turn: Opacity below 0, Duration over 1000000000, an int for
			// the Int64 Duration (InvalidCastException, with no widening), Speed above 10.0, and a
			// string not in Align's list.
			Assert.Throws<ArgumentOutOfRangeException>(() => Spec("Opacity").Value = -1);
			Assert.Throws<ArgumentOutOfRangeException>(() => Spec("Duration").Value = 1000000001L);
			Assert.Throws<InvalidCastException>(() => Spec("Duration").Value = 5);
			Assert.Throws<ArgumentOutOfRangeException>(() => Spec("Speed").Value = 10.5);
			Assert.Throws<ArgumentOutOfRangeException>(() => Spec("Align").Value = "Middle");
			// Writing 500 straight into the design object skips the spec's check, but reading it
			// back through the spec throws, so the range is also checked on read.
			region.Design.set_Prop(Spec("Opacity").Index, 500);
			Assert.Throws<ArgumentOutOfRangeException>(() => Spec("Opacity").Value);
		}

		[Fact]
		public void SerializeSkipsDefaultsAndWritesInvariantText()
		{
			// Opacity and Name at their current values write nothing. With saveTask true, FileName
			// still writes its empty value while Speed writes nothing even at 2.5. Every written
			// element is preceded by a comment holding the spec's description.
			Assert.Equal("", Serialize(Spec("Opacity"), false));
			Assert.Equal("", Serialize(Spec("Name"), false));
			Assert.Equal("<!--The title's FileName.--><FileName value=\"\" />", Serialize(Spec("FileName"), true));
			Spec("Speed").Value = 2.5;
			Assert.Equal("", Serialize(Spec("Speed"), true));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// Under de-DE the output stays invariant text: 2.5 and 3, 4.
				Assert.Equal("<!--The title's Speed.--><Speed value=\"2.5\" />", Serialize(Spec("Speed"), false));
				Spec("ShadowOffset").Value = new Point(3, 4);
				Assert.Equal("<!--The title's ShadowOffset.--><ShadowOffset value=\"3, 4\" />", Serialize(Spec("ShadowOffset"), false));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb))
				region.Save(writer, false);
			// A whole-region save leaves out Version and writes Rect as X, Y, width, height, here
			// 10, 20, 100, 50.
			Assert.DoesNotContain("Version", sb.ToString());
			Assert.Contains("<Rect value=\"10, 20, 100, 50\" />", sb.ToString());
		}

		[Fact]
		public void DeserializeReadsEachForm()
		{
			// Separate X and Y attributes take precedence over value, and value alone is read as
			// well; Width and Height work the same way.
			Deserialize(Spec("ShadowOffset"), "X=\"5\" Y=\"6\" value=\"1, 1\"");
			Assert.Equal(new Point(5, 6), Spec("ShadowOffset").Value);
			Deserialize(Spec("ShadowOffset"), "value=\"7, 8\"");
			Assert.Equal(new Point(7, 8), Spec("ShadowOffset").Value);
			Deserialize(Spec("TextureSize"), "Width=\"5\" Height=\"6\"");
			Assert.Equal(new Size(5, 6), Spec("TextureSize").Value);
			Deserialize(Spec("TextureSize"), "value=\"7, 8\"");
			Assert.Equal(new Size(7, 8), Spec("TextureSize").Value);
			Spec("Note").Value = "x";
			// A missing value attribute empties Note, Version keeps 1.0 whatever is read, and
			// Opacity without a value throws XmlException.
			Deserialize(Spec("Note"), "");
			Assert.Equal("", Spec("Note").Value);
			Deserialize(Spec("Version"), "value=\"9.9\"");
			Assert.Equal("1.0", Spec("Version").Value);
			Assert.Throws<XmlException>(() => Deserialize(Spec("Opacity"), ""));

			// An enum value can be given by index, so 2 gives Right. Index 3 is out of range
			// unless the info carries MELVETRO_PROP_NO_CHECK_RANGE; then a spec made from that
			// info passes the raw 3 to the design object.
			Deserialize(Spec("Align"), "value=\"2\"");
			Assert.Equal("Right", Spec("Align").Value.ToString());
			Assert.Throws<ArgumentOutOfRangeException>(() => Deserialize(Spec("Align"), "value=\"3\""));
			MELVETROPropertyInfo info = region.Design.GetPropertyInfo(Spec("Align").Index);
			info.attributes |= MELVETROPropertyFlags.MELVETRO_PROP_NO_CHECK_RANGE;
			Deserialize(TitlePropertySpec.Create(region, info), "value=\"3\"");
			Assert.Equal(3, region.Design.get_Prop(info.index));
		}

		[Fact]
		public void FileNameIsRelativeToTheDestinationAndAMissingFileAsks()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "frames.txt"), "a");
			// Relative names resolve against the destination file's folder and are written back
			// relative, as frames.txt.
			TitlePropertySpecFileName.DestinationFileName = Path.Combine(dir, "project.tprj");
			TitlePropertySpec spec = Spec("FileName");
			Deserialize(spec, "value=\"frames.txt\"");
			Assert.Equal(Path.Combine(dir, "frames.txt"), spec.Value);
			Assert.Equal("<!--The title's FileName.--><FileName value=\"frames.txt\" />", Serialize(spec, false));

			// A missing file raises a dialog, and Ignore sets the value to an empty string.
			Assert.Contains("Title: FileName|The file does not exist." + Environment.NewLine + Path.Combine(dir, "gone.txt"),
				Assert.Single(Helpers.Answer(() => Deserialize(spec, "value=\"gone.txt\""), Helpers.Press(DialogResult.Ignore))));
			Assert.Equal("", spec.Value);
			// Retry opens a second dialog captioned Open, which is cancelled; the third dialog is
			// answered Abort, which ends in ProcessedException wrapping FileNotFoundException.
			List<string> seen = Helpers.Answer(() => Assert.IsType<FileNotFoundException>(Assert.Throws<ProcessedException>(
				() => Deserialize(spec, "value=\"gone.txt\"")).InnerException),
				Helpers.Press(DialogResult.Retry), Helpers.Press(DialogResult.Cancel), Helpers.Press(DialogResult.Abort));
			Assert.Equal(3, seen.Count);
			Assert.StartsWith("Open|", seen[1]);
			Directory.Delete(dir, true);
		}
	}
}
