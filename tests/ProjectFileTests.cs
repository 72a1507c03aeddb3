/*
 * Reads and writes whole project files and single object files through TitleProject and
 * TitleObject, and compares them as flat lists of strings. Each list holds the project's name and
 * standard, then each object's name and ZOrderBase, then each region property as region.name=value
 * in invariant text. Most tests start from sample.tprj in Helpers.Dir and edit its text to make
 * bad or changed files. Loading errors surface either as XmlException for bad structure or as
 * ProcessedException after a dialog, which is answered through Helpers.Answer with Helpers.Press.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PritaRo.Example;
using Xunit;

namespace PritaRo.Tests
{
	public class ProjectFileTests
	{
		static string Sample
		{
			get { return File.ReadAllText(Path.Combine(Helpers.Dir, "sample.tprj")); }
		}

		static void Load(TitleProject project, string text)
		{
			// The project text is sent as UTF-8 bytes; the object file test below works with
			// UTF-16 (Encoding.Unicode) instead.
			project.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
		}

		static List<string> Values(TitleObjectBase obj)
		{
			List<string> values = new List<string>();
			values.Add(obj.Name + " " + obj.ZOrderBase);
			foreach (TitleRegionBase region in obj)
				foreach (TitleProperties.TitlePropertySpec spec in region.Properties.Properties)
					values.Add(region.Name + "." + spec.Name + "=" + Convert.ToString(spec.Value, CultureInfo.InvariantCulture));
			return values;
		}

		static List<string> Values(TitleProject project)
		{
			List<string> values = new List<string>();
			values.Add(project.Name + " " + project.Standard);
			foreach (TitleObjectBase obj in project)
				values.AddRange(Values(obj));
			return values;
		}

		static byte[] Save(TitleProject project)
		{
			MemoryStream ms = new MemoryStream();
			// Saved with false and no file name, unlike Program.Main, which passes true and the
			// output path.
			project.SaveToStream(ms, false, null);
			return ms.ToArray();
		}

		[Fact]
		public void SampleLoadsAndSavesTheSameValues()
		{
			using (TitleProject project = Helpers.LoadSample())
			{
				List<string> values = Values(project);
				// The first 16 entries set the expected order: the project, then Headline with its
				// region Caption, then Credits. FileName is expected back as a full path in
				// Helpers.Dir.
				Assert.Equal(new[] { "Sample PAL720x576", "Headline 200", "Caption.Name=Caption", "Caption.ZOrder=7",
					"Caption.Rect={X=40,Y=400,Width=640,Height=80}", "Caption.Opacity=80", "Caption.Duration=250",
					"Caption.Speed=2.5", "Caption.ShadowOffset={X=3,Y=4}", "Caption.TextureSize={Width=64, Height=32}",
					"Caption.TextColor=Color [A=255, R=255, G=200, B=0]", "Caption.Align=Center",
					"Caption.FileName=" + Path.Combine(Helpers.Dir, "intro.txt"), "Caption.Version=1.0",
					"Caption.Note=Opening caption", "Credits 0" }, values.GetRange(0, 16));
				Assert.Equal(2, project[1].Count);
				Assert.Contains("Names.ShadowOffset={X=2,Y=2}", values);
				Assert.Contains("Names.TextureSize={Width=128, Height=128}", values);
				Assert.Contains("Roles.Align=Left", values);

				byte[] saved = Save(project);
				using (TitleProject again = new TitleProject())
				{
					again.LoadFromStream(new MemoryStream(saved));
					// Round trip: the reloaded project must give the same values, and saving it
					// again must give the same bytes.
					Assert.Equal(values, Values(again));
					Assert.Equal(saved, Save(again));
				}
			}
		}

		/// <summary>
		/// Each case changes one attribute of the sample: count removed, size removed, count of 3
		/// that does not match the objects, count of x, or ZOrderBase of 2x.
		/// </summary>
		[Theory]
		[InlineData("count=\"2\" size", "size")]
		[InlineData("size=\"720, 576\" ", "")]
		[InlineData("count=\"2\"", "count=\"3\"")]
		[InlineData("count=\"2\" size", "count=\"x\" size")]
		[InlineData("ZOrderBase=\"200\"", "ZOrderBase=\"2x\"")]
		public void BadProjectFilesRaiseXmlException(string from, string to)
		{
			using (TitleProject project = new TitleProject())
				Assert.Throws<XmlException>(() => Load(project, Sample.Replace(from, to)));
		}

		[Fact]
		public void ProjectFileWithoutObjectsIsBad()
		{
			// A count of 0 with no child elements is refused with its own message.
			Assert.Equal("The file holds no title objects.", Assert.Throws<XmlException>(
				() => Load(new TitleProject(), "<TitleProject count=\"0\" size=\"720, 576\" name=\"Empty\"/>")).Message);
		}

		[Fact]
		public void UnknownPropertyWarnsAndStopsWhenAnsweredNo()
		{
			// An unknown property element raises a question box. No stops the load with
			// ProcessedException; a second load into the same project, answered Yes, goes on and
			// ends with both objects.
			string text = Sample.Replace("<Note value=\"Opening caption\" />", "<Bogus value=\"1\" />");
			using (TitleProject project = new TitleProject())
			{
				List<string> seen = Helpers.Answer(
					() => Assert.Throws<ProcessedException>(() => Load(project, text)), Helpers.Press(DialogResult.No));
				Assert.StartsWith("Properties of Caption|A property could not be loaded." + Environment.NewLine
					+ "Caption: 'Bogus' is not a property of Caption.", Assert.Single(seen));
				Assert.EndsWith(Environment.NewLine + "Go on loading?", seen[0]);
				Helpers.Answer(() => Load(project, text), Helpers.Press(DialogResult.Yes));
				Assert.Equal(2, project.Count);
			}
		}

		[Fact]
		public void ObjectFileLoadsSavesAndSetsProperties()
		{
			byte[] saved;
			List<string> values;
			using (TitleProject project = Helpers.LoadSample())
			{
				MemoryStream ms = new MemoryStream();
				// project[1] is Credits. Its object file is UTF-16 text, so it is decoded and
				// re-encoded with Encoding.Unicode.
				project[1].SaveToStream(ms);
				saved = ms.ToArray();
				values = Values(project[1]);
				string text = Encoding.Unicode.GetString(saved);

				// Loading properties only from the text with 60 changed to 33 sets the first
				// region's Opacity to 33.
				project[1].LoadPropertiesFromStream(new MemoryStream(Encoding.Unicode.GetBytes(text.Replace("\"60\"", "\"33\""))));
				Assert.Equal(33, Helpers.Spec(project[1][0], "Opacity").Value);

				List<string> seen = new List<string>();
				// A file for another object, or one with a different region count, is refused
				// after an OK box that names the cause.
				foreach (string bad in new[] { text.Replace("name=\"Credits\"", "name=\"Other\""), text.Replace("count=\"2\"", "count=\"1\"") })
					seen.AddRange(Helpers.Answer(() => Assert.Throws<ProcessedException>(
						() => project[1].LoadPropertiesFromStream(new MemoryStream(Encoding.Unicode.GetBytes(bad)))),
						Helpers.Press(DialogResult.OK)));
				Assert.Equal(2, seen.Count);
				Assert.Contains("It is for 'Other', not for 'Credits'.", seen[0]);
				Assert.Contains("The number of regions differs.", seen[1]);

				// A fixed-size, non-writable MemoryStream makes the write fail; the test expects
				// one OK box and then ProcessedException.
				seen = Helpers.Answer(() => Assert.Throws<ProcessedException>(() => project[1].SaveToStream(new MemoryStream(new byte[0], false))),
					Helpers.Press(DialogResult.OK));
				Assert.Single(seen);
			}
			using (TitleProject project = new TitleProject())
			{
				// A new object in a new project reads the whole object file, not only its
				// properties, and must list the same values.
				TitleObject copy = new TitleObject(project);
				copy.LoadFromStream(new MemoryStream(saved));
				Assert.Equal(values, Values(copy));
			}
		}

		[Fact]
		public void ExampleWritesAProjectItLoadsAgain()
		{
			// Main runs twice, sample to first and then first to second; the two outputs must be
			// equal text. Console output is captured and restored in finally.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string first = Path.Combine(dir, "first.tprj");
			string second = Path.Combine(dir, "second.tprj");
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assert.Equal(0, Program.Main(new[] { Path.Combine(Helpers.Dir, "sample.tprj"), first }));
				Assert.Equal(0, Program.Main(new[] { first, second }));
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("    Align = Center", output.ToString());
			Assert.True(File.Exists(Path.Combine(dir, "first.Credits.task")));
			Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
			Directory.Delete(dir, true);
		}
	}
}
