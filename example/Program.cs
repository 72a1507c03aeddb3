// The caller's part of the library: the concrete project and object classes, and a run that loads
// the project file named first, prints it, inits it against a stand-in target of its size and
// saves it, with its task files, to the file named second.
using System;
using System.IO;
using System.Xml;
using LogotypeLib;
using SLTOOLKITLib;
using PritaRo.TitleProperties;

namespace PritaRo.Example
{
	/// <summary>
	/// The object type the base class creates while a project is read, and the place where Init is
	/// passed on to every object.
	/// </summary>
	public class TitleProject : TitleProjectBase
	{
		/// <summary>
		/// Called for each object element met while loading; the new object is tied to this project
		/// and is handed the reader at its current position.
		/// </summary>
		protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
		{
			TitleObject obj = new TitleObject(this);
			obj.Deserialize(reader);
			return obj;
		}

		public override void Init(ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
		{
			// The base Init runs first, then each object in Items order. The foreach casts every
			// item to TitleObject, so an item of any other type throws InvalidCastException.
			base.Init(iTitleTarget, iResourceHolder);
			foreach (TitleObject obj in Items)
				obj.Init(iTitleTarget, iResourceHolder);
		}
	}

	public class TitleObject : TitleObjectBase
	{
		public TitleObject(TitleProjectBase parent) : base(parent)
		{
		}

		protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
		{
			// Every region read from a file gets true as its first argument;
			// RunModeShowsEveryPropertyReadOnly builds its region with false instead.
			return new TitleRegionBase(true, this, reader);
		}

		public void Init(object iTitleTarget, object iResourceHolder)
		{
			InitRegions(iTitleTarget, iResourceHolder);
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			// Exit code 2 means a wrong argument count and 0 a full run. Failures while loading or
			// saving are not caught here, so they end the run with an exception.
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Example.exe project-in project-out");
				return 2;
			}
			StandInTitler.Register(TitleProjectBase.CLSID_ExternalWrapper);
			using (TitleProject project = new TitleProject())
			{
				// Set to the input's full path before loading and to the output's full path before
				// saving. The tests show that file-name properties are resolved and written
				// relative to this path.
				TitlePropertySpecFileName.DestinationFileName = Path.GetFullPath(args[0]);
				using (FileStream fs = File.OpenRead(args[0]))
					project.LoadFromStream(fs);

				Console.WriteLine("{0}: {1} x {2}", project.Name, project.DX, project.DY);
				foreach (TitleObjectBase obj in project.Items)
				{
					Console.WriteLine("{0} (ZOrderBase {1})", obj.Name, obj.ZOrderBase);
					foreach (TitleRegionBase region in obj.Items)
					{
						Console.WriteLine("  {0}", region.Name);
						foreach (TitlePropertySpec spec in region.Properties.Properties)
							Console.WriteLine("    {0} = {1}", spec.Name, spec.Value);
					}
				}

				// One object serves as both the title target and the resource holder, sized DX by
				// DY.
				StandInTitleTarget target = new StandInTitleTarget(project.DX, project.DY);
				project.Init(target, target);

				string outFile = Path.GetFullPath(args[1]);
				TitlePropertySpecFileName.DestinationFileName = outFile;
				using (FileStream fs = File.Create(outFile))
					project.SaveToStream(fs, true, outFile);
				Console.WriteLine("saved {0}", outFile);
			}
			return 0;
		}
	}
}
