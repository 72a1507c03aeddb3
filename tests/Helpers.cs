using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LogotypeLib;
using PritaRo.Example;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PritaRo.Tests
{
	static class Helpers
	{
		static Helpers()
		{
			StandInTitler.Register(TitleProjectBase.CLSID_ExternalWrapper);
		}

		public static string Dir
		{
			get { return Path.GetDirectoryName(typeof(Helpers).Assembly.Location); }
		}

		/// <summary>
		/// A fresh 720x576 project with one object that holds a region for each CLSID given.
		/// </summary>
		public static TitleObject NewObject(TitleProject project, params Guid[] clsids)
		{
			project.Standard = EStandard.PAL720x576;
			TitleObject obj = new TitleObject(project);
			project.Add(obj);
			foreach (Guid clsid in clsids)
				obj.Add(new TitleRegionBase(true, obj, clsid, new System.Drawing.Rectangle(10, 20, 100, 50)));
			return obj;
		}

		public static TitleProject LoadSample()
		{
			TitleProject project = new TitleProject();
			TitleProperties.TitlePropertySpecFileName.DestinationFileName = Path.Combine(Dir, "sample.tprj");
			using (FileStream fs = File.OpenRead(Path.Combine(Dir, "sample.tprj")))
				project.LoadFromStream(fs);
			return project;
		}

		public static TitleProperties.TitlePropertySpec Spec(TitleRegionBase region, string name)
		{
			return (TitleProperties.TitlePropertySpec)region.Properties.Properties[region.Properties.Properties.IndexOf(name)];
		}

		public static Action<Form> Press(DialogResult result)
		{
			return delegate(Form form) { form.DialogResult = result; };
		}

		/// <summary>
		/// Runs action on this thread and hands each modal form it opens to the next answer (Cancel
		/// once they run out). Returns "caption|text" of each form answered.
		/// </summary>
		public static List<string> Answer(Action action, params Action<Form>[] answers)
		{
			List<string> seen = new List<string>();
			List<Form> answered = new List<Form>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (!form.Modal || answered.Contains(form))
						continue;
					answered.Add(form);
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					seen.Add(form.Text + "|" + (text != null ? text.GetValue(form) : ""));
					WaitForFileView(form);
					if (seen.Count <= answers.Length)
						answers[seen.Count - 1](form);
					else
						form.DialogResult = DialogResult.Cancel;
					break;
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Dispose();
			}
			return seen;
		}

		/// <summary>
		/// Mono's file dialog lists its folder on a worker thread, which ends the whole run when
		/// the dialog has closed before it is done; so a dialog is answered only after it.
		/// </summary>
		static void WaitForFileView(Control control)
		{
			foreach (Control child in control.Controls)
			{
				FieldInfo vfs = child.GetType().GetField("vfs", BindingFlags.Instance | BindingFlags.NonPublic);
				object fileSystem = vfs != null ? vfs.GetValue(child) : null;
				if (fileSystem != null)
				{
					System.Threading.Thread worker = (System.Threading.Thread)fileSystem.GetType().GetField("worker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fileSystem);
					if (worker != null)
						worker.Join();
				}
				WaitForFileView(child);
			}
		}
	}
}
