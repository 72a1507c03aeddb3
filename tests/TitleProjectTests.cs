/*
 * Tests project-wide rules of TitleProject: the screen size and frame rate of each video standard,
 * automatic z-order bases, unique object names, the size check in Init, and the file extensions
 * and dialog filter.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SLTOOLKITLib;
using PritaRo.Example;
using Xunit;

namespace PritaRo.Tests
{
	public class TitleProjectTests
	{
		[Theory]
		[InlineData(EStandard.PAL720x576, 720, 576, 25.0)]
		[InlineData(EStandard.NTSC720x480, 720, 480, 29.97)]
		[InlineData(EStandard.PALHALF352x576, 352, 576, 25.0)]
		[InlineData(EStandard.NTSCHALF352x480, 352, 480, 29.97)]
		public void StandardGivesSizeAndRate(EStandard standard, int dx, int dy, double rate)
		{
			TitleProject project = new TitleProject();
			project.Standard = standard;
			Assert.Equal(new Size(dx, dy), project.ScreenSize);
			// Frame rates are compared exactly, so 29.97 must be the stored double.
			Assert.Equal(rate, project.FrameRate);
		}

		[Fact]
		public void ZOrderBasesSkipClashesAndRestartOnClear()
		{
			TitleProject project = new TitleProject();
			Assert.Equal(0, project.GetZOrderBaseAuto());
			TitleObject a = new TitleObject(project);
			project.Add(a);
			a.ZOrderBase = 130;
			// With a base at 130, the next automatic base is 200; with 320 it becomes 400.
			Assert.Equal(200, project.GetZOrderBaseAuto());
			TitleObject b = new TitleObject(project);
			project.Add(b);
			b.ZOrderBase = 320;
			Assert.Equal(400, project.GetZOrderBaseAuto());

			// With a at 130, 170 is refused and 180 accepted, and the refused value leaves 320 in
			// place.
			Assert.Throws<ArgumentException>(() => b.ZOrderBase = 170);
			Assert.Equal(320, b.ZOrderBase);
			b.ZOrderBase = 180;
			Assert.Equal(180, b.ZOrderBase);

			project.Clear();
			Assert.Empty(project);
			// After Clear each call still hands out a new base with no objects present: 0, then
			// 100.
			Assert.Equal(0, project.GetZOrderBaseAuto());
			Assert.Equal(100, project.GetZOrderBaseAuto());
		}

		[Fact]
		public void NewObjectsGetUniqueNames()
		{
			TitleProject project = new TitleProject();
			TitleObject a = new TitleObject(project);
			project.Add(a);
			TitleObject b = new TitleObject(project);
			project.Add(b);
			TitleObject c = new TitleObject(project);
			project.Add(c);
			// Later objects get the default name with _0, _1 appended.
			Assert.Equal(new[] { "TitleObject", "TitleObject_0", "TitleObject_1" }, new[] { a.Name, b.Name, c.Name });
			Assert.True(project.IsUniqueObjectName("TitleObject", a));
			Assert.False(project.IsUniqueObjectName("TitleObject", b));
			// null excludes no object, so a holding the name makes it not unique.
			Assert.False(project.IsUniqueObjectName("TitleObject", null));
			b.Name = "TitleObject";
			// Renaming to a taken name keeps the old name.
			Assert.Equal("TitleObject_0", b.Name);
		}

		[Fact]
		public void InitChecksTargetSize()
		{
			TitleProject project = new TitleProject();
			project.Standard = EStandard.PAL720x576;
			ExternalException ex = Assert.Throws<ExternalException>(
				() => project.Init(new StandInTitleTarget(720, 480), null));
			// The message gives both sizes as width x height.
			Assert.Equal("The output target does not fit the project." + Environment.NewLine
				+ "Project: 720 x 576; target: 720 x 480.", ex.Message);
			project.Init(new StandInTitleTarget(720, 576), null);
		}

		[Fact]
		public void ExtensionsAndFilterComeFromResources()
		{
			TitleProject project = new TitleProject();
			TitleObject obj = new TitleObject(project);
			Assert.Equal("tprj", TitleProjectBase.GetProjectExtension());
			Assert.Equal("TitleObject.task", obj.GetTaskExtension());
			// Description and pattern alternate, separated by |, as Windows Forms file dialogs
			// expect.
			Assert.Equal("Task files of this object (*.TitleObject.task)|*.TitleObject.task|Task files (*.task)|*.task",
				obj.GetTaskFilter());
		}
	}
}
