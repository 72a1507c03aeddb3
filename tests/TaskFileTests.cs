/*
 * Tests how title objects save, load and check task files. Each test gets a fresh temporary folder
 * of short frame lists and writes task XML through Task. It then drives TitleObject through
 * SaveTask, LoadTaskFromFile, CheckAndGetTaskInfo and the FileName property. A frame list whose
 * first line is loop or loop-open marks a looping region, and the expected durations count only
 * the lines after that marker. Dispose releases the shared project and deletes the folder with
 * everything the tests wrote into it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LogotypeLib;
using PritaRo.Example;
using Xunit;

namespace PritaRo.Tests
{
	public class TaskFileTests : IDisposable
	{
		/// <summary>
		/// A new GUID per test instance keeps folders apart, since xUnit builds the class anew for
		/// every test.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		readonly TitleProject project = new TitleProject();

		public TaskFileTests()
		{
			Directory.CreateDirectory(dir);
			// Line counts matter: the duration checks divide frame counts by 25 frames a second,
			// so three.txt lasts 3/25 s and five.txt 0.2 s.
			File.WriteAllLines(Path.Combine(dir, "three.txt"), new[] { "a", "b", "c" });
			File.WriteAllLines(Path.Combine(dir, "five.txt"), new[] { "a", "b", "c", "d", "e" });
			File.WriteAllLines(Path.Combine(dir, "loop.txt"), new[] { "loop", "a", "b", "c", "d" });
			File.WriteAllLines(Path.Combine(dir, "open.txt"), new[] { "loop-open", "a", "b" });
			File.WriteAllLines(Path.Combine(dir, "open10.txt"), new[] { "loop-open", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
		}

		public void Dispose()
		{
			project.Dispose();
			// The recursive delete also removes the task files the tests save.
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes a task file for an object with a region Title and a region Title_0, naming the
		/// frame files given.
		/// </summary>
		string Task(string title, string title0, string regionName = "Title_0", string objectName = "TitleObject")
		{
			string path = Path.Combine(dir, Guid.NewGuid() + ".task");
			// Object and region names are written as given, and loading compares them with the
			// object: a task for Other is refused, and a region named Nobody is reported.
			File.WriteAllText(path, "<Regions count=\"2\" name=\"" + objectName + "\">"
				+ "<region CLSID=\"" + StandInTitler.CLSID + "\" name=\"Title\"><FileName value=\"" + title + "\"/></region>"
				+ "<region CLSID=\"" + StandInTitler.CLSID + "\" name=\"" + regionName + "\"><FileName value=\"" + title0 + "\"/></region>"
				+ "</Regions>");
			return path;
		}

		[Fact]
		public void SaveTaskNamesTheFile()
		{
			TitleObject obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID);
			// Each row pairs the path given to SaveTask with the file that must appear. The
			// object's task extension replaces .tprj or .task or is appended, a name already
			// ending in it is kept, and b_TitleObject only gains .task.
			string[,] names = {
				{ "a.TitleObject.task", "a.TitleObject.task" },
				{ "b_TitleObject", "b_TitleObject.task" },
				{ "c.tprj", "c.TitleObject.task" },
				{ "d.task", "d.TitleObject.task" },
				{ "e", "e.TitleObject.task" } };
			for (int i = 0; i < names.GetLength(0); i++)
			{
				obj.SaveTask(Path.Combine(dir, names[i, 0]));
				Assert.True(File.Exists(Path.Combine(dir, names[i, 1])), names[i, 1]);
			}
			// Five distinct files show that no save overwrote another.
			Assert.Equal(5, Directory.GetFiles(dir, "*.task").Length);
		}

		[Fact]
		public void ProjectSaveWritesTasksOfObjectsWithSeveralRegions()
		{
			using (TitleProject sample = Helpers.LoadSample())
			using (FileStream fs = File.Create(Path.Combine(dir, "out.tprj")))
				sample.SaveToStream(fs, true, Path.Combine(dir, "out.tprj"));
			// Only the Credits object gets a task file beside out.tprj.
			Assert.Equal(new[] { Path.Combine(dir, "out.Credits.task") }, Directory.GetFiles(dir, "*.task"));
		}

		[Fact]
		public void LoadTaskFromFileLoadsCheckedFilesOnly()
		{
			TitleObject obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID);
			string task = Task("three.txt", Path.Combine(dir, "five.txt"));
			obj.LoadTaskFromFile(task);
			// three.txt was written relative, so it is resolved against the task file's folder.
			Assert.Equal(Path.Combine(dir, "three.txt"), obj[0].IRunTime.TaskName);
			Assert.Equal(Path.Combine(dir, "five.txt"), obj[1].IRunTime.TaskName);
			Assert.Equal(task, obj.FileName);

			string bad = Task("five.txt", "three.txt", "Title_0", "Other");
			// A task written for an object named Other yields one dialog message, answered with
			// OK, and leaves the region and FileName empty rather than half loaded.
			Assert.Contains("It is for 'Other'", Assert.Single(Helpers.Answer(() => obj.LoadTaskFromFile(bad), Helpers.Press(DialogResult.OK))));
			Assert.Equal("", obj[0].IRunTime.TaskName);
			Assert.Equal("", obj.FileName);
		}

		[Fact]
		public void CheckAndGetTaskInfoReportsLoopErrorsAndDuration()
		{
			TitleObject obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID);
			// The longer of 3 and 5 frames at 25 frames a second gives 0.2 s.
			Check(obj, Task("three.txt", "five.txt"), false, 0, 0.2);
			// loop.txt has five lines, but the first marks the loop, so four frames give 4/25 s.
			Check(obj, Task("three.txt", "loop.txt"), true, 0, 4 / 25.0);
			Check(obj, Task("open.txt", "open10.txt"), true, 0, 10 / 25.0);
			// Beside a plain three-frame region, the ten loop-open frames neither set loop nor
			// count, giving 3/25 s.
			Check(obj, Task("open10.txt", "three.txt"), false, 0, 3 / 25.0);
			// A missing frame file still reports the other region's 3/25 s, along with a nonzero
			// code and a message.
			Assert.Contains("does not exist", Check(obj, Task("three.txt", "missing.txt"), false, 0x80000005, 3 / 25.0));
			Assert.Contains("Region: Nobody", Check(obj, Task("three.txt", "five.txt", "Nobody"), false, 0x80000005, 3 / 25.0));
		}

		static string Check(TitleObjectBase obj, string task, bool loop, uint hr, double duration)
		{
			bool gotLoop;
			uint gotHr;
			string errorMsg;
			double gotDuration;
			obj.CheckAndGetTaskInfo(task, out gotLoop, out gotHr, out errorMsg, out gotDuration);
			Assert.Equal(loop, gotLoop);
			Assert.Equal(hr, gotHr);
			// Compared to six decimal places, so results such as 3/25 match despite floating-point
			// rounding.
			Assert.Equal(duration, gotDuration, 6);
			// An empty message must go with a zero code, and any other code must carry a message.
			Assert.Equal(hr == 0, errorMsg == "");
			return errorMsg;
		}

		[Fact]
		public void ObjectFileNameLoadsThroughRunTimeOrTaskFile()
		{
			TitleObject one = Helpers.NewObject(project, StandInTitler.CLSID);
			string three = Path.Combine(dir, "three.txt");
			// With one region, a frame file goes straight to that region's run-time TaskName.
			one.FileName = three;
			Assert.Equal(three, one[0].IRunTime.TaskName);
			Assert.Equal(three, one.FileName);
			// A missing file raises one dialog, throws ProcessedException and leaves FileName
			// empty.
			Assert.Single(Helpers.Answer(() => Assert.Throws<ProcessedException>(() => one.FileName = Path.Combine(dir, "none.txt")),
				Helpers.Press(DialogResult.OK)));
			Assert.Equal("", one.FileName);

			using (TitleProject other = new TitleProject())
			{
				TitleObject two = Helpers.NewObject(other, StandInTitler.CLSID, StandInTitler.CLSID);
				string task = Task("three.txt", "five.txt");
				// With two regions, FileName is read as a task file, and setting it to empty
				// clears every region.
				two.FileName = task;
				Assert.Equal(task, two.FileName);
				Assert.Equal(Path.Combine(dir, "five.txt"), two[1].IRunTime.TaskName);
				two.FileName = "";
				Assert.Equal("", two.FileName);
				Assert.Equal("", two[0].IRunTime.TaskName);
				Assert.Equal("", two[1].IRunTime.TaskName);
			}
		}
	}
}
