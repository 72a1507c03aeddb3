/*
 * Holds an ordered set of title regions that belong to one parent project, and keeps the object's
 * unique name and z-order base in step with that project. Task files are read in two passes:
 * CheckTask or CheckTaskNode first validates the root "Regions" element against the regions
 * already present, then DeserializeProperties applies each region's settings by name. Full loading
 * goes through LoadFromStream and Deserialize, which build new regions through the abstract
 * DeserializeRegion. Serialize writes the same element, attributes and region order back out.
 * _fileName, the ZOrderBase pair and TitleProperties.TitlePropertySpecFileName.DestinationFileName
 * are shared between these paths.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ExtendedInterface.Localization;

using Logotype;
using SLTOOLKITLib;

namespace PritaRo
{
	public abstract class TitleObjectBase : TitleRegionsCollection, IDisposable
	{
#region static

		public const double NANOSECONDS	= 1e+9;
		public const double UNITS		= 1e+7;
		public const double UNITSMS		= 1e+4;

		/// <summary>
		/// These XML names are used both by Serialize when writing and by the Deserialize,
		/// DeserializeProperties and CheckTaskNode readers, so renaming one breaks reading files
		/// that already exist.
		/// </summary>
		public const string strRootNode		= "Regions";
		public const string strCountXMLAttr	= "count";
		public const string strSizeXMLAttr	= "size";
		public const string strNameXMLAttr	= "name";
		public const string strZOrderBaseXMLAttr = "ZOrderBase";

		/// <summary>
		/// Compact results that region.CheckTask reports. CheckTaskNode maps them to bit flags:
		/// Loop becomes 2, LoopNoDuration becomes 4, and any other value becomes 1.
		/// </summary>
		private const int CheckResultLoop			= 1;
		private const int CheckResultLoopNoDuration	= 2;

		protected static int ObjectCount = 0;
#endregion

		private TitleProjectBase _parent = null;

		#region Properties

		public TitleProjectBase ParentBase { get { return _parent; } }

		// Ф-я, сериализующие регион. Предусмотрена перегибка для каждого из вариантов проекта.
		protected abstract TitleRegionBase DeserializeRegion(System.Xml.XmlTextReader reader);
		protected bool disposed = false;

#endregion

		/// <summary>
		/// The parent must be stored before GetUniqueName runs, because the uniqueness test asks
		/// ParentBase. The real z-order is only seeded here and is not pushed to regions, since
		/// none exist yet.
		/// </summary>
		public TitleObjectBase(TitleProjectBase parent)
		{
			_parent = parent;
			_name = GetUniqueName("TitleObject");
			_ZOrderBaseReal	= _parent.LastZOrderBase;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Items is this collection, so Items.Clear calls the overridden Clear, which disposes each
		/// region before removing it. The finalizer path skips this step. Deserialize resets
		/// disposed and re-registers finalization, so the object can be filled again after Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					this.Items.Clear();
				}
			}
			disposed = true;
		}

		~TitleObjectBase()
		{
			Dispose(false);
		}
		#endregion

		public Size GridSize
		{
			get
			{
				return ParentBase.GridSize;
			}
		}

		[Browsable(false)]
		public virtual System.Drawing.Size ScreenSize
		{
			get
			{
				return ParentBase.ScreenSize;
			}
		}

		[Browsable(false)]
		public int DX
		{
			get { return ScreenSize.Width ; }
		}
		[Browsable(false)]
		public int DY
		{
			get { return ScreenSize.Height ; }
		}

		private string _fileName = "";

		/// <summary>
		/// With exactly one region, the task name comes from that region's runtime and not from
		/// _fileName.
		/// </summary>
		public virtual string FileName
		{
			get
			{
				if(Items.Count == 1)
				{
					TitleRegionBase region = Items[0];
					if(region != null)
					{
						return region.IRunTime.TaskName;
					}
				}
				return _fileName;
			}
			// Null is treated as empty. With one region, the task is loaded straight into its
			// runtime. On failure the user is asked, and any answer except Yes clears the task and
			// throws ProcessedException; Yes keeps the name anyway. With several regions, a
			// non-empty name goes through LoadTaskFromFile, which stores _fileName only on
			// success, and an empty name clears every region's task.
			set
			{
				if(value == null)
				{
					value = String.Empty;
				}
				if(Items.Count == 1)
				{
					TitleRegionBase region = Items[0];
					try
					{
						if(region != null)
						{
							region.IRunTime.LoadTask(value);
						}
					}
					catch (COMException ex)
					{
						if(DialogResult.Yes != WarningBox.Show(ex, region.Design.name)
							)
						{
							ClearTask();
							throw new ProcessedException(ex);
						}
					}
					catch(Exception ex)
					{
						if(WarningBox.Show(ex, region.Design.name, WarningBox.MessageType.Warning) != DialogResult.Yes)
						{
							ClearTask();
							throw new ProcessedException(ex);
						}
					}
					this._fileName = value;
				}
				else
				{
					if(value != String.Empty)
					{
						this.LoadTaskFromFile(value);
					}
					else
					{
						foreach(TitleRegionBase region in Items)
						{
							region.IRunTime.LoadTask("");
						}
						_fileName = "";
					}
				}
			}
		}

		private int _ZOrderBase = 0;
		/// <summary>
		/// Preview is switched off while the value changes and is restored in finally, even when
		/// the setter throws. Zero means automatic and skips the uniqueness test. For example,
		/// changing 3 to 5 zeroes the field while the parent checks 5; if 5 is taken, the field
		/// goes back to 3 and ArgumentException is thrown.
		/// </summary>
		public virtual int ZOrderBase
		{
			get
			{
				return _ZOrderBase;
			}
			set
			{
				bool oldPreview = this.ParentBase.Preview;
				this.ParentBase.Preview = false;
				try
				{
					if(value != 0 && 
						_ZOrderBase	!= value)
					{
						int oldValue = _ZOrderBase;
						_ZOrderBase = 0;
						if(!this.ParentBase.CheckUniqueZOrder(value))
						{
							_ZOrderBase = oldValue;
							throw new ArgumentException("ZOrderBaseError");
						}
					}
					_ZOrderBase = value;

					// Setting zero while preview was on leaves the applied z-order as it was; any
					// other case copies the new value to ZOrderBaseReal.
					if(_ZOrderBase != 0 || !oldPreview)
					{
						ZOrderBaseReal = _ZOrderBase;
					}
				}
				finally
				{
					this.ParentBase.Preview = oldPreview;
				}
			}
		}

		private int _ZOrderBaseReal = 0;
		/// <summary>
		/// Setting this copies the value to every current region's Design.zOrderBase. Regions added
		/// later only get it when it is set again, for example by InitRegions.
		/// </summary>
		public virtual int ZOrderBaseReal
		{
			get
			{
				return _ZOrderBaseReal;
			}
			set
			{
				_ZOrderBaseReal = value;
				foreach (TitleRegionBase region in Items)
				{
					region.Design.zOrderBase = _ZOrderBaseReal;
				}
			}
		}

		/// <summary>
		/// The parent's rule is checked first. Among this object's regions, the region being named
		/// is skipped, so keeping its own name still counts as unique.
		/// </summary>
		public virtual bool IsUniqueName(string name, TitleRegionBase region)
		{
			bool res = _parent.IsUniqueName(name, region);;
			if(!res) return res;

			foreach(TitleRegionBase itr in Items)
			{
				if(itr != region && itr.Name == name)
				{
					res = false;
					break;
				}
			}
			return res;
		}

		protected bool IsUniqueObjectName(string name)
		{
			return ParentBase.IsUniqueObjectName(name, this);
		}

		/// <summary>
		/// Appends or bumps a numeric suffix until the parent accepts the name. For example, a
		/// taken "TitleObject" becomes "TitleObject_0", and if that is taken it becomes
		/// "TitleObject_1". When the text after the last underscore is not a number, as in "A_b",
		/// parsing fails, nothing is trimmed, and "A_b_0" is tried.
		/// </summary>
		public string GetUniqueName(string name)
		{
			while(!IsUniqueObjectName(name))
			{
				int postfix = 0;
				int index = name.LastIndexOf( '_' );
				if( index != -1 )
				{
					try
					{
						postfix = int.Parse( name.Substring( index+1, name.Length - index - 1 ) );
						++postfix;
						name = name.Remove( index, name.Length - index );
					}
					catch{ postfix = 0;}
				}
				name = name + "_" + postfix.ToString();
			}
			return name;
		}

		/// <summary>
		/// Returns the object itself, so Items and this are the same collection.
		/// </summary>
		[Browsable(false)]
		public TitleRegionsCollection Items
		{
			get { return this; }
		}

		private string _name = null;
		[Browsable(false)]
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = GetUniqueName(value);
			}
		}

		[Browsable(false)]
		public virtual double FrameRate
		{
			get
			{
				return ParentBase.FrameRate;
			}
		}

		public void ClearRegions()
		{
			Clear();
		}

		/// <summary>
		/// Each region is disposed before it is removed, so removed regions must not be used
		/// afterwards.
		/// </summary>
		public override void Clear()
		{
			foreach(TitleRegionBase region in Items)
			{
				region.Dispose();
			}
			base.Clear();
		}

		/// <summary>
		/// An explicit non-zero ZOrderBase wins; zero asks the parent for an automatic value.
		/// </summary>
		protected virtual int GetZOrderBase()
		{
			if(ZOrderBase != 0)
			{
				return ZOrderBase;
			}

			return this.ParentBase.GetZOrderBaseAuto();
		}
		/// <summary>
		/// The real z-order is refreshed first so that every region has it. ZOrder is passed by
		/// reference and each region advances it, so regions take consecutive orders from 1 in
		/// collection order.
		/// </summary>
		protected void InitRegions(object iTitleTarget, object iResourceHolder)
		{
			ZOrderBaseReal = GetZOrderBase();

			int ZOrder = 1;
			foreach (TitleRegionBase region in Items)
			{
				region.Init(iTitleTarget, iResourceHolder, ref ZOrder);
			}
		}
		/// <summary>
		/// The count must equal the number of regions already present. A missing name attribute is
		/// read as empty, so it only matches an object whose Name is empty. Region elements are
		/// then matched by name until the reader returns to the root's depth, and names that match
		/// no region are skipped silently.
		/// </summary>
		public void DeserializeProperties(System.Xml.XmlTextReader reader, bool taskOnly)	// Считывание свойств из файла.
		{
			int nCount = -1;
			if(reader[strCountXMLAttr] == null)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLAttributeIsMissing",
					strCountXMLAttr, strRootNode
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}
			nCount = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);
			if(nCount != Items.Count)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLTaskCountWrong", 
					System.Environment.NewLine
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}

			string name = "";
			if(reader[strNameXMLAttr] != null)
			{
				name = reader[strNameXMLAttr];
			}
			if(name != Name)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLTaskNameWrong",
					System.Environment.NewLine,
					name, Name
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}


			int readDepth = reader.Depth;
			while( reader.Read() && 
				reader.Depth != readDepth)
			{
				if( reader.Name == "region" )
				{
					TitleRegionBase region = this.FindRegionByName( reader[strNameXMLAttr] );
					if(region != null)
					{
						region.DeserializeProperties(reader);
					}
				}
			}
		}

		/// <summary>
		/// Validation-only overload: all gathered results are discarded.
		/// </summary>
		protected void CheckTaskNode(System.Xml.XmlTextReader reader)
		{
			bool loop;
			uint hr;
			string errorMsg;
			double duration;

			this.CheckTaskNode(reader, false, out loop, out hr, out errorMsg, out duration);
		}

		/// <summary>
		/// This is stricter than DeserializeProperties because the name attribute is required. Any
		/// error from a region lookup or check is caught, so one bad region does not stop the scan.
		/// When getInfo is false, these per-region results are dropped and only the root checks can
		/// throw.
		/// </summary>
		protected void CheckTaskNode(System.Xml.XmlTextReader reader, bool getInfo, 
			out bool loop, out uint hr, out string errorMsg, out double duration)
		{
			int nCount = -1;
			if(reader[strCountXMLAttr] == null)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLAttributeIsMissing",
					strCountXMLAttr, strRootNode
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}
			nCount = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);
			if(nCount != Items.Count)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLTaskCountWrong", 
					System.Environment.NewLine
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}

			string name = "";

			if(reader[strNameXMLAttr] == null)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLAttributeIsMissing",
					strNameXMLAttr, strRootNode
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}
			name = reader[strNameXMLAttr];
			if(name != Name)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLTaskNameWrong",
					System.Environment.NewLine,
					name, Name
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}

			loop = false;

			int maxFrameCount = 0;
			int readDepth = reader.Depth;
			hr = WarningBox.S_OK;
			errorMsg = String.Empty;
			int resultFlags = 0;
			bool durationInSync = false;
			int maxFrameCountLoop = 0;

			StringBuilder errorMsgBuilder = new StringBuilder();
			while (reader.Read() && reader.Depth != readDepth)
			{
				if(reader.NodeType == XmlNodeType.Element && reader.Name =="region")
				{
					// Per-region results; they keep their S_OK and zero defaults if the lookup
					// throws before region.CheckTask runs.
					int checkResultCompact = 0;
					int frameCount = 0;
					uint hrcr = WarningBox.S_OK;
					string str;

					try
					{
						string regionName = reader[strNameXMLAttr];
						if(regionName == null)
						{
							str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
								"XMLAttributeIsMissing",
								strNameXMLAttr, strRootNode
								);
							throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
						}
						TitleRegionBase region = FindRegionByName(regionName);
						if(region == null)
						{
							str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
								"XMLTaskRegionNameWrong", System.Environment.NewLine, regionName
								);
							throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
						}
						region.CheckTask(reader, getInfo, out checkResultCompact, out hrcr, out str, out frameCount);
					}
					catch(ExternalException ex)
					{
						hrcr = (uint)ex.ErrorCode;
						str = ex.Message;
					}
					catch(Exception ex)
					{
						hrcr = 0x80000005;
						str = ex.Message;
					}
					if(getInfo)
					{
						// Если требуется, вытаскиваем инфу.
						int resultFlag;
						// A region that reports no result still counts as flag 1, a non-looping
						// region.
						switch(checkResultCompact)
						{
							case CheckResultLoopNoDuration:
								resultFlag = 4;
								break;
							case CheckResultLoop:
								resultFlag = 2;
								break;
							default:
								resultFlag = 1;
								break;
						}
						resultFlags |= resultFlag;

						// Looping regions without their own duration are tracked apart, so they do
						// not stretch the length of regions that do have one.
						if(checkResultCompact == CheckResultLoopNoDuration)
						{
							maxFrameCountLoop = Math.Max(maxFrameCountLoop, frameCount);
						}
						else
						{
							durationInSync = true;
							maxFrameCount = Math.Max(maxFrameCount, frameCount);
						}
						if(hrcr != WarningBox.S_OK || (hrcr == WarningBox.S_FALSE && str != String.Empty) )
						{
							// 0x80071401 and S_FALSE are kept as S_FALSE; every other failure
							// becomes 0x80000005. Once hr holds 0x80000005, later S_FALSE results
							// cannot replace it.
							if(hrcr == 0x80071401 || hrcr == WarningBox.S_FALSE)
							{
								hrcr = WarningBox.S_FALSE;
							}
							else
							{
								hrcr = 0x80000005;
							}

							if(hr != 0x80000005)
							{
								hr = hrcr;
							}
							errorMsgBuilder.Append(str);
							errorMsgBuilder.Append(System.Environment.NewLine);
						}
					}
				}
			}
			if(hr != WarningBox.S_OK || errorMsgBuilder.Length > 0)
			{
				errorMsg = errorMsgBuilder.ToString();
			}

			// Loop is true if any region loops, or if every region is LoopNoDuration. For example,
			// flags 1|4 = 5 give false, and flags 4 alone give true.
			loop = (resultFlags & 2) != 0 || resultFlags == 4;

			// If any region has a duration, the longest of those sets the length; otherwise the
			// longest loop does. For example, 250 frames at 25 fps gives 10 seconds.
			if(durationInSync)
			{
				duration = maxFrameCount / this.FrameRate;
			}
			else
			{
				duration = maxFrameCountLoop / this.FrameRate;
			}

		}

		/// <summary>
		/// Null or empty returns null. Otherwise the first region whose name is exactly equal wins.
		/// </summary>
		protected TitleRegionBase FindRegionByName(string regionName)
		{
			if(regionName != null && regionName != String.Empty)
			{
				foreach(TitleRegionBase tr in Items)
				{
					if(regionName == tr.Name)
					{
						return tr;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Goes through the FileName setter with an empty name. Any exception is swallowed, so
		/// cleanup never throws to the caller.
		/// </summary>
		protected void ClearTask()
		{
			try
			{
				FileName = null;
			}
			catch {}
		}
		/// <summary>
		/// Only the first "Regions" element is checked; if there is none, nothing is checked and
		/// nothing fails. Parse errors from the count attribute are rethrown as XmlException with
		/// the reader's position.
		/// </summary>
		protected void CheckTask(System.Xml.XmlTextReader reader)
		{
			try
			{
				while (reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element && reader.Name == TitleObjectBase.strRootNode)
					{
						CheckTaskNode(reader);
						break;
					}
				}
			}
			catch(FormatException e)
			{
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			} 
			catch(OverflowException e)
			{
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			}
		}
		/// <summary>
		/// Mirrors CheckTask, but applies the properties instead of checking them.
		/// </summary>
		protected void LoadTask(System.Xml.XmlTextReader reader)
		{
			try
			{
				while (reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element && reader.Name == TitleObjectBase.strRootNode)
					{
						DeserializeProperties(reader, true);
						break;
					}
				}
			}
			catch(FormatException e)
			{
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			} 
			catch(OverflowException e)
			{
				throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
			}
		}
		/// <summary>
		/// The file is opened twice. The first pass runs the root count and name checks, so region
		/// properties are only applied after those pass. Failures are shown, unless already shown
		/// as ProcessedException, and then the task is cleared; nothing is rethrown. _fileName is
		/// set only on success.
		/// </summary>
		public void LoadTaskFromFile(string fileName)
		{
			this.ClearTask();
			TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;

			XmlTextReader reader = null;
			try
			{
				using(FileStream fs = File.OpenRead(fileName))
				{
					reader = new XmlTextReader(fs);

					this.CheckTask(reader);
					reader.Close();
					// The reader is set to null so that finally does not close it a second time.
					reader = null;
				}

				using(FileStream fs = File.OpenRead(fileName))
				{
					reader = new XmlTextReader(fs);
					this.LoadTask(reader);
				}
				this._fileName = fileName;
			}
			catch(ProcessedException)
			{
				ClearTask();
			}
			catch(Exception e)
			{
				Error.Show(e);
				ClearTask();
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Results start as "no loop, S_OK, zero length". Errors while reading are returned as
		/// 0x80000005 with their message and are not thrown. File.OpenRead sits outside the try, so
		/// a missing file still throws to the caller.
		/// </summary>
		public void CheckAndGetTaskInfo(string fileName, 
			out bool loop, out uint hr, out string errorMsg, out double duration)
		{
			loop = false;
			hr = WarningBox.S_OK;
			duration = 0;
			errorMsg = String.Empty;

			TitleProperties.TitlePropertySpecFileName.DestinationFileName = fileName;
			using(FileStream fs = File.OpenRead(fileName))
			{
				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(fs);
					try
					{
						while (reader.Read())
						{
							if(reader.NodeType == XmlNodeType.Element &&
								reader.Name == TitleObjectBase.strRootNode)
							{
								CheckTaskNode(reader, true, out loop,out hr,out errorMsg, out duration);
								return;
							}
						}
					}
					catch(FormatException e)
					{
						throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
					} 
					catch(OverflowException e)
					{
						throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
					}
				}
				catch(Exception e)
				{
					hr = 0x80000005;
					errorMsg = e.Message;
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}
				}
			}
		}


		/// <summary>
		/// A single region supplies its own file mask; otherwise a localized filter is built from
		/// the object-specific and base task extensions.
		/// </summary>
		public string GetTaskFilter()
		{
			if(Items.Count == 1)
			{
				TitleRegionBase region = Items[0];
				if(region != null)
				{
					return region.IRunTime.GetFileMask();
				}
			}
			return LocalizationManager.Inst.Format(typeof(TitleObjectBase),
				"TaskFilter", this.GetTaskExtension(), GetTaskExtensionBase());
		}

		/// <summary>
		/// Regions are appended, not replaced; LoadFromStream clears them beforehand. The name goes
		/// through the Name setter, so a taken name gets a suffix. A ZOrderBase value goes through
		/// its setter and can throw ArgumentException on a clash.
		/// </summary>
		public void Deserialize(System.Xml.XmlTextReader reader)
		{
			int nCount = -1;
			if(reader[strCountXMLAttr] == null)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLAttributeIsMissing",
					strCountXMLAttr, strRootNode
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}
			nCount = int.Parse(reader[strCountXMLAttr], System.Globalization.NumberStyles.Integer);

			if(reader[strNameXMLAttr] != null)
			{
				Name = reader[strNameXMLAttr];
			}

			// -1 marks an absent attribute; Serialize leaves it out for task-only files.
			int nZOrder = -1;
			if(reader[strZOrderBaseXMLAttr] != null)
			{
				nZOrder = int.Parse(reader[strZOrderBaseXMLAttr], System.Globalization.NumberStyles.Integer);
			}
			if(nZOrder != -1)
				ZOrderBase = nZOrder;

			int readDepth = reader.Depth;
			int realCount = 0;
			while( reader.Read() && 
				reader.Depth != readDepth)
			{
				if( reader.Name == "region" )
				{
					Items.Add(this.DeserializeRegion(reader));
					realCount++;
				}
			}

			// Проверим, если КОличество элементов не совпало...
			if(nCount != realCount)
			{
				string str = LocalizationManager.Inst.Format(typeof(TitleObjectBase),
					"XMLAttributeCountWrong", 
					strCountXMLAttr, strRootNode
					);
				throw new XmlException(str, null, reader.LineNumber, reader.LinePosition);
			}

			// Objects with several regions and no file name get one derived from the destination
			// file. For example, "show.prj" with Name "Obj" and extension "ext" becomes
			// "show.Obj.ext".
			string destinationFileName = TitleProperties.TitlePropertySpecFileName.DestinationFileName;
			if(destinationFileName != null && destinationFileName != String.Empty)
			{
				if(realCount > 1 && FileName == String.Empty)
				{
					this._fileName = Path.ChangeExtension(destinationFileName, this.GetTaskExtension());
				}
			}

			if(this.disposed)
			{
				GC.ReRegisterForFinalize(this);
				this.disposed = false;
			}
		}
		/// <summary>
		/// Applies properties to the regions already present. New errors are shown once and wrapped
		/// as ProcessedException, and ones already wrapped pass through unchanged, so callers do
		/// not show them twice.
		/// </summary>
		public void LoadPropertiesFromStream(Stream stream)
		{
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(stream);
				try
				{
					while (reader.Read())
					{
						if(reader.NodeType == XmlNodeType.Element &&
							reader.Name == TitleObjectBase.strRootNode)
						{
							DeserializeProperties(reader, false);
							break;
						}
					}
				}
				catch(FormatException e)
				{
					throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
				} 
				catch(OverflowException e)
				{
					throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
				}
			}
			catch(ProcessedException)
			{
				throw;
			}
			catch(Exception e)
			{
				Error.Show(e);
				throw new ProcessedException(e);
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
		}
		/// <summary>
		/// Regions are cleared first. Ending with no regions, including when there is no "Regions"
		/// element, is an error. Every failure clears the regions again, so the object is not left
		/// half-loaded.
		/// </summary>
		public void LoadFromStream(Stream stream)
		{
			ClearRegions();

			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(stream);
				try
				{
					while (reader.Read())
					{
						if(reader.NodeType == XmlNodeType.Element &&
							reader.Name == TitleObjectBase.strRootNode)
						{
							Deserialize(reader);
							break;
						}
					}

					if(Items.Count == 0)
					{
						throw new XmlException(LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "BadProjectFile"));
					}

				}
				catch(FormatException e)
				{
					throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
				} 
				catch(OverflowException e)
				{
					throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
				}
			}
			catch(ProcessedException)
			{
				ClearRegions();
				throw;
			}
			catch(Exception e)
			{
				Error.Show(e);
				ClearRegions();
				throw new ProcessedException(e);
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
		}
		public void Serialize(XmlWriter xmlWr, bool saveTaskOnly)
		{
			Serialize(xmlWr, this.Items, this.Name, this.ZOrderBase, saveTaskOnly);
		}
		
		/// <summary>
		/// Static so that any region collection can be written under a given name. ZOrderBase is
		/// the user setting, with zero meaning automatic, not the real value; it is left out of
		/// task-only output. An empty name is left out as well.
		/// </summary>
		public static void Serialize(XmlWriter xmlWr, TitleRegionsCollection Items, string name, int zOrderBase, bool saveTaskOnly)
		{
			xmlWr.WriteStartElement(strRootNode);
			xmlWr.WriteAttributeString( strCountXMLAttr, Items.Count.ToString() );
			if(!saveTaskOnly)
			{
				xmlWr.WriteAttributeString(strZOrderBaseXMLAttr, zOrderBase.ToString());
			}
			if(name != null && name != String.Empty)
			{
				xmlWr.WriteAttributeString(strNameXMLAttr, name);
			}

			// Регионы в порядке добавления.
			foreach (TitleRegionBase region in Items)
			{
				region.Save(xmlWr, saveTaskOnly);
			}
			xmlWr.WriteEndElement();
		}

		/// <summary>
		/// Writes UTF-16 XML with a standalone declaration. In finally, the writer is flushed
		/// before a MemoryStream is trimmed to its length, so the capacity matches the written
		/// data.
		/// </summary>
		public void SaveToStream(Stream stream)
		{
			XmlTextWriter tw = null;

			try
			{
				tw = new XmlTextWriter(stream, System.Text.Encoding.Unicode );
				tw.Formatting	= Formatting.Indented;
				tw.Indentation	= 4;

				tw.WriteStartDocument(true);

				this.Serialize(tw, false);

				tw.WriteEndDocument();
			}
			catch(ProcessedException)
			{
				throw;
			}
			catch (Exception exc)
			{
				Error.Show(exc);
				throw new ProcessedException(exc);
			}
			finally
			{
				if(tw != null)
				{
					tw.Flush();
					if(stream is MemoryStream)
					{
						// Освобождаем кусок памяти, который мог истратиться.
						((MemoryStream)stream).Capacity = (int)stream.Length;
					}
					tw.Close();
				}
			}
		}

		/// <summary>
		/// Produces the object name plus the localized extension; for example, Name "Obj" with
		/// extension "ext" gives "Obj.ext".
		/// </summary>
		public string GetTaskExtension()
		{
			string str = Name;
			str += ".";
			str += LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");

			return str;
		}

		public static string GetTaskExtensionBase()
		{
			return LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "TaskNameExtension");
		}

		/// <summary>
		/// Normalizes the target name, taking Name "Obj" and extension "ext" as an example:
		/// "a.Obj.ext" stays as it is, "a.Obj" becomes "a.Obj.ext", "a.ext" or a project extension
		/// is replaced to give "a.Obj.ext", and "a" becomes "a.Obj.ext". File.Create overwrites an
		/// existing file, and only task data is saved.
		/// </summary>
		public void SaveTask(string fileName)
		{
			if(!fileName.EndsWith(GetTaskExtension()))
			{
				if(fileName.EndsWith(Name))
				{
					fileName += "." + GetTaskExtensionBase();
				}
				else if(fileName.EndsWith(GetTaskExtensionBase()) ||
					fileName.EndsWith(TitleProjectBase.GetProjectExtension()))
				{
					fileName = Path.ChangeExtension(fileName, GetTaskExtension());
				}
				else
				{
					fileName += "." + GetTaskExtension();
				}
			}
			using(FileStream fs = File.Create(fileName))
			{
				XmlTextWriter tw = null;
				try
				{
					tw = new XmlTextWriter( fs, System.Text.Encoding.Unicode );
					tw.Formatting	= Formatting.Indented;
					tw.Indentation	= 4;
					tw.WriteStartDocument(true);
					{
						Serialize(tw, true);
					}
					tw.WriteEndDocument();
				}
				finally
				{
					if(tw != null)
					{
						tw.Flush();
						tw.Close();
					}
				}
			}
		}
	}
}
