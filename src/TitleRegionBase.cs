/*
 * Holds one title region backed by a COM titler object created from a CLSID. If that object does
 * not expose the design interface, an external wrapper object is created and initialised with the
 * CLSID instead. The same object then serves as design, run-time and alpha interface, and its
 * property list fills the property bag. Regions are read from and written to a region XML element
 * with CLSID and name attributes, and z-orders handed out at Init are kept unique through a table
 * shared by all regions. The parent must be set before the design is created, since grid size,
 * screen size, z-order base and frame rate come from it.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;

using LogotypeLib;
using ExtendedInterface.Localization;
using PritaRo.TitleProperties;

namespace PritaRo
{
	//
	// class for titlers
	//
	public class TitleRegionBase : IDisposable, ISLTMTitleCallback
	{
		#region consts and statics
		/// <summary>
		/// Fallback grid size used by GridSize when the region has no parent.
		/// </summary>
		public const int	defAlignX					= 16;
		public const int	defAlignY					= 2;
		/// <summary>
		/// Element and attribute names used by Save and read back by DeserializeProperties and
		/// CheckTask.
		/// </summary>
		public const string strRootNode					= "region";
		public const string strClsidXMLAttr				= "CLSID";
		public const string strNameXMLAttr				= "name";
		/// <summary>
		/// Only the property with this decoded name is examined by CheckTask.
		/// </summary>
		public const string strTaskNode					= "FileName";

		/// <summary>
		/// Shared by all regions and keyed by z-order; Init skips any value present, Dispose
		/// removes the region's own nonzero z-order.
		/// </summary>
		public static Hashtable ZOrderCollection = new Hashtable();
		/// <summary>
		/// Clears the shared z-order table for every region at once.
		/// </summary>
		public static void ResetCount()
		{
			ZOrderCollection.Clear ();
		}
		#endregion
		#region properties
		#region titler objects accessors
		public ISLTMTitleDesign Design
		{
			get
			{
				return _design;
			}
		}

		public ISLTMTitleRunTime2 IRunTime
		{
			get
			{
				return _iRunTime;
			}
		}

		public IPritaRoAlpha ICommonAlpha
		{
			get
			{
				return _iCommonAlpha;
			}
		}		

		public ExtendedInterface.Windows.Forms.PropertyBag Properties
		{
			get
			{
				return _properties;
			}
		}

		protected TitleObjectBase ParentBase
		{
			get
			{
				return _parent;
			}
			set
			{
				_parent = value;
			}
		}
		#endregion
		#endregion
		
		#region data and properties
		//
		// data
		//
		public readonly bool				_designMode;
		private TitleObjectBase				_parent;
		protected object					_titleComObject			= null;
		private ISLTMTitleDesign			_design					= null;
		private ISLTMTitleRunTime2			_iRunTime				= null;
		private IPritaRoAlpha		_iCommonAlpha			= null;
		protected Guid						_titleClsid				= new Guid();
		private TitlePropertyBag			_properties				= new TitlePropertyBag();


		//
		// IDisposable members
		//
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected bool disposed = false; // does not need thread sync

		/// <summary>
		/// Managed clean-up runs only from Dispose(); the finalizer path skips it but still drops
		/// the interfaces and releases the COM object once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.Design != null) 
					{
						// Read before Uninit while the design interface is still held.
						int zOrder = this.Design.zOrder;
						if (zOrder != 0) 
							ZOrderCollection.Remove (zOrder);
					}
					this.Properties.Properties.Clear(); // make sure all properties releases Design
					this.IRunTime.Uninit();
				}

				this._iRunTime		= null;
				this._design		= null;
				this._iCommonAlpha	= null;
				//
				if (this._titleComObject != null && Marshal.IsComObject(_titleComObject))
					Marshal.ReleaseComObject(_titleComObject);
				this._titleComObject = null;
			}
			disposed = true;
		}

		~TitleRegionBase()
		{
			Dispose(false);
		}

		//
		// creating of the titler COM object
		//
		protected void CreateIDesign(Guid clsid, Size screenSize)
		{
			_titleClsid = clsid;
			// Passing true makes an unregistered CLSID throw instead of returning null.
			_titleComObject = Activator.CreateInstance(Type.GetTypeFromCLSID(_titleClsid, true));
			if (!(_titleComObject is ISLTMTitleDesign))
			{
				if (Marshal.IsComObject(_titleComObject))
					Marshal.ReleaseComObject(_titleComObject);
				// The object could not act as a design, so it is released and the wrapper created
				// in its place is initialised with the requested CLSID by reference.
				_titleComObject = Activator.CreateInstance(Type.GetTypeFromCLSID(TitleProjectBase.CLSID_ExternalWrapper));
				ISLTMTitleWrapper wrapper = (ISLTMTitleWrapper)_titleComObject;
				tagSIZE gridSize = new tagSIZE();
				gridSize.cx = this.ParentBase.GridSize.Width;
				gridSize.cy = this.ParentBase.GridSize.Height;
				wrapper.Init(gridSize, this, _designMode ? 1 : 0, ref clsid);
				_design = (ISLTMTitleDesign)_titleComObject;
			}
			else
			{
				_design = (ISLTMTitleDesign)_titleComObject;
				tagSIZE gridSize = new tagSIZE();
				gridSize.cx = this.ParentBase.GridSize.Width;
				gridSize.cy = this.ParentBase.GridSize.Height;
				// Design mode is passed to the titler as 1 or 0 and this object serves as its
				// callback.
				Design.Init(gridSize, this, _designMode ? 1 : 0);
			}
			// These casts throw if the object lacks the run-time or alpha interface.
			_iRunTime = (ISLTMTitleRunTime2)_titleComObject;
			_iCommonAlpha = (IPritaRoAlpha)_titleComObject;
			SetScreenSize(screenSize);

			// One spec per property index in index order, so the bag's name lookup in
			// DeserializeProperties matches the titler's list.
			int count = Design.PropertyCount;
			for (int i = 0; i < count; i++)
			{
				MELVETROPropertyInfo info = Design.GetPropertyInfo(i);
				TitlePropertySpec spec = TitlePropertySpec.Create(this, info);
				_properties.Properties.Add(spec);
			}
			Design.zOrderBase = this.ParentBase.ZOrderBaseReal;
		}

		#endregion

		#region ctors
		//
		// constructors
		//

		//
		// ctor for adding new region
		//
		public TitleRegionBase(bool designMode, TitleObjectBase parent, Guid clsid, Rectangle rc)
		{
			try
			{
				// The parent is stored first because CreateIDesign and the screen size lookup both
				// read it.
				this._parent = parent;
				_designMode = designMode;
				CreateIDesign(clsid, this.ParentBase.ScreenSize);
				this.Location = new Point (rc.Left, rc.Top);
				this.Rect = rc;
				// A clashing default name gets a numeric suffix from GetUniqueName.
				this.Design.name = GetUniqueName (this.Design.name);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// When the titler has no z-order yet, the first free slot from the parent's base is taken
		/// and the caller's counter moves past it: base 100, counter 0, with 100 and 101 taken,
		/// passes 102 and leaves the counter at 3. Otherwise 0 is passed and the counter is
		/// unchanged.
		/// </summary>
		public virtual void Init(object target, object resHolder, ref int zOrder) 
		{
			if (Design.zOrder == 0)
			{
				while (ZOrderCollection.Contains (ParentBase.ZOrderBaseReal + zOrder)) 
					zOrder++;
				IRunTime.Init(target, resHolder, ParentBase.ZOrderBaseReal + zOrder, (int)this.ParentBase.FrameRate);
				zOrder++;
			}
			else 
				IRunTime.Init(target, resHolder, 0, (int)this.ParentBase.FrameRate);
		}

		public virtual void Uninit()
		{
			this.IRunTime.Uninit();
		}

		public bool Preview
		{
			get
			{
				// Preview state lives on the parent's parent, so every region under it shares one
				// flag.
				return this.ParentBase.ParentBase.Preview;
			}
			set
			{
				this.ParentBase.ParentBase.Preview = value;
			}
		}
		//
		// ctor for readin from XML
		//
		public TitleRegionBase(bool designMode, TitleObjectBase parent, XmlTextReader reader)
		{
			_parent = parent;
			_designMode = designMode;
			// _titleClsid is still empty here, so the CLSID attribute decides which titler is
			// created.
			DeserializeProperties(reader);
		}

		/// <summary>
		/// An empty CLSID throws; a first call creates the design, later calls must carry the same
		/// CLSID. Child nodes are then read until the reader returns to the region's depth, and
		/// each one must name an existing property. A failing property shows a warning box: Yes
		/// skips it and keeps loading, any other answer stops with ProcessedException.
		/// </summary>
		public void DeserializeProperties(XmlTextReader reader)
		{
			Guid readedClsid = new Guid(reader[strClsidXMLAttr]);
			if (readedClsid == Guid.Empty)
				throw new XmlException(LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLAttributeIsMissing", strClsidXMLAttr, strRootNode), null, reader.LineNumber, reader.LinePosition);

			if (_titleClsid == Guid.Empty)
				CreateIDesign(readedClsid, this.ParentBase.ScreenSize);
			else if (readedClsid != _titleClsid)
				throw new XmlException(LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLClsidWrong", this.Name), null, reader.LineNumber, reader.LinePosition);

			//
			// reading properties
			//
			Design.BeginInit();
			try
			{
				int nodeDepth = reader.Depth;
				// Stops at the region's end element, or at the next sibling when the region
				// element is empty.
				while (reader.Read() && reader.Depth != nodeDepth) 
				{
					#region reading properties
					try 
					{
						// Nodes without a name, such as whitespace, are skipped.
						if (reader.Name == string.Empty)
							continue;
						int index = this.Properties.Properties.IndexOf (XmlConvert.DecodeName(reader.Name));
						if (index == -1)
							// not present
							throw new XmlException(LocalizationManager.Inst.FormatP(typeof(TitleRegionBase), Design.name, "NameNotPresent", XmlConvert.DecodeName(reader.Name), Design.name), null, reader.LineNumber, reader.LinePosition);
						TitlePropertySpec ps = (TitlePropertySpec)this.Properties.Properties[index];
						ps.Deserialize(reader);
					}
					catch (ProcessedException)
					{
						// Already reported to the user, so rethrown without another box.
						throw;
					}
					catch (COMException comEx)
					{
						// Only the warning HRESULT gives a Yes/No box; other COM errors get an OK
						// box, so they always end the load.
						if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show (comEx, Design.name))
							throw new ProcessedException (comEx);
					}
					catch (Exception ex)
					{
						if (System.Windows.Forms.DialogResult.Yes != WarningBox.Show (ex, Design.name, WarningBox.MessageType.Warning))
							throw new ProcessedException (ex);
					}
					#endregion
				}
			}
			finally
			{
				// EndInit runs even when loading stops, so the titler never stays in init mode.
				Design.EndInit();
			}
		}
		/// <summary>
		/// The out values are set first, so the early returns report no loop, zero duration and
		/// success. Only the first FileName child is examined; errors are returned as an HRESULT
		/// and message instead of being thrown.
		/// </summary>
		public void CheckTask(XmlTextReader reader, bool getInfo, out int loop, out uint hr, out string errorMsg, out int duration)
		{
			loop = 0;
			duration = 0;
			hr = WarningBox.S_OK;
			errorMsg = string.Empty;
			Guid readedClsid = new Guid(reader[strClsidXMLAttr]);
			if (readedClsid == Guid.Empty)
				throw new XmlException(LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLAttributeIsMissing", strClsidXMLAttr, strRootNode), null, reader.LineNumber, reader.LinePosition);
			if (readedClsid != _titleClsid)
				throw new XmlException(LocalizationManager.Inst.Format(typeof(TitleRegionBase), "XMLClsidWrong", this.Name), null, reader.LineNumber, reader.LinePosition);
			if (!getInfo)
				return;
			int nodeDepth = reader.Depth;
			while (reader.Read() && reader.Depth != nodeDepth) 
			{
				try 
				{
					if (reader.Name == string.Empty)
						continue;
					string name = XmlConvert.DecodeName(reader.Name);
					if(name != strTaskNode)
						continue;
					string tmpNameStr = reader["value"];
					if (tmpNameStr == null)
						tmpNameStr = string.Empty;
					// A relative file name is resolved against the folder of the destination file:
					// clip.avi with destination C:\work\show.xml becomes C:\work\clip.avi.
					if ((tmpNameStr != string.Empty) && (TitlePropertySpecFileName.DestinationFileName != string.Empty))
					{
						string rootStr = System.IO.Path.GetPathRoot (tmpNameStr);
						if ((rootStr == null) || (rootStr == string.Empty))
						{
							string dirStr = System.IO.Path.GetDirectoryName(TitlePropertySpecFileName.DestinationFileName)+System.IO.Path.DirectorySeparatorChar;
							tmpNameStr = dirStr + tmpNameStr;
						}
					}
					try
					{
						IRunTime.GetTaskInfo (tmpNameStr, out loop, out duration);
					}
					catch (ExternalException extEx)
					{
						hr			= (uint)extEx.ErrorCode;
						errorMsg	= extEx.Message;
					}
				}
				catch (ExternalException extEx)
				{
					hr			= (uint)extEx.ErrorCode;
					errorMsg	= extEx.Message;
				}

				catch (Exception ex) 
				{
					hr			= WarningBox.E_FAIL;
					errorMsg	= ex.Message;
				}
				// Reached only after the FileName node has been handled, so later nodes are never
				// read.
				return;
			}
		}

		/// <summary>
		/// Read-only properties are not written; saveTaskOnly is passed to each spec to choose what
		/// it writes.
		/// </summary>
		public virtual void Save(XmlWriter xmlWr, bool saveTaskOnly)
		{
			xmlWr.WriteComment(Design.Description);
			xmlWr.WriteStartElement (strRootNode);
			xmlWr.WriteAttributeString (strClsidXMLAttr, _titleClsid.ToString());
			xmlWr.WriteAttributeString (strNameXMLAttr, this.Name);
			foreach (TitlePropertySpec spec in this.Properties.Properties)
				if (spec.ReadOnly == false)
					spec.Serialize (xmlWr, saveTaskOnly);
			xmlWr.WriteEndElement ();
		}
		#endregion

		#region position/size/name
		//
		// position/size/name
		//
		protected int round(int val, int align)
		{
			int ret = val;
			if (this.Design != null && this.Design.AlignToGrid != 0) 
				ret = ((val + Math.Sign(val) * align/2)/align)*align;
			return ret;
		}

		public Size GridSize 
		{
			get
			{
				if (_parent != null)
					return this.ParentBase.GridSize;
				return new Size (defAlignX, defAlignY);
			}
		}

		protected bool IsUniqueName (string name)
		{
			return this.ParentBase.IsUniqueName(name, this);
		}

		/// <summary>
		/// Appends or bumps a numeric suffix until the parent accepts the name: Text becomes
		/// Text_0, a taken Text_0 becomes Text_1. When the text after the last underscore is not a
		/// number, as in A_b, it is kept and _0 is appended.
		/// </summary>
		public string GetUniqueName (string name)
		{
			while (!IsUniqueName(name))
			{
				int num = 0;
				int underPos = name.LastIndexOf('_');
				if (underPos != -1)
				{
					try
					{
						num = Int32.Parse(name.Substring(underPos+1, name.Length-underPos-1))+1;
						name = name.Remove(underPos, name.Length-underPos);
					}
					catch
					{
						num = 0;
					}
				}
				name +="_"+num.ToString();
			}
			return name;
		}

		public virtual string Name
		{
			get
			{
				return Design.name;
			}
			set
			{
				Design.name = GetUniqueName(value);
			}
		}

		/// <summary>
		/// The titler stores edges; the width and height here are right minus left and bottom minus
		/// top.
		/// </summary>
		public virtual Rectangle Rect
		{
			get
			{
				tagRECT rect;
				rect = Design.Rect;
				return new Rectangle (rect.left, rect.top, rect.right-rect.left, rect.bottom-rect.top);
			}
			set
			{
				tagRECT rect;
				rect = new tagRECT();
				rect.left = value.X;
				rect.top = value.Y;
				rect.right = value.Right;
				rect.bottom = value.Bottom;
				try
				{
					// An ArgumentException from the titler is swallowed, leaving the previous
					// rectangle in place; Location and Size below do the same.
					Design.Rect = rect;
				}
				catch (ArgumentException){} 
			}
		}

		public virtual Point Location
		{
			get
			{
				tagPOINT pt;
				pt = Design.Location;
				return new Point (pt.x, pt.y);
			}
			set
			{
				tagPOINT pt;
				pt = new tagPOINT();
				pt.x = value.X;
				pt.y = value.Y;
				try
				{
					Design.Location = pt;
				}
				catch (ArgumentException){} 
			}
		}

		public virtual Size Size
		{
			get
			{
				tagSIZE sz;
				sz = Design.Size;
				return new Size (sz.cx, sz.cy);
			}
			set
			{
				tagSIZE sz;
				sz = new tagSIZE();
				sz.cx = value.Width;
				sz.cy = value.Height;
				try
				{
					Design.Size = sz;
				}
				catch (ArgumentException){} 
			}
		}
		#endregion

		#region ToString
		//
		// ToString
		//
		public override string ToString ()
		{
			return Name;
		}
		#endregion

		#region clipping logic
		//
		// clipping 
		//
		public virtual void BuildClipRects()
		{
		}
		#endregion

		#region mouse interactions, resizing, etc
		//
		// mouse interactions, resizing, etc
		//
		public virtual bool Contains (Point pt)
		{
			return Rect.Contains(pt);
		}

		/// <summary>
		/// True when any region in the collection contains the point.
		/// </summary>
		public static bool Contains (TitleRegionsCollection regions, Point pt)
		{
			foreach (TitleRegionBase region in regions)
			{
				if (region.Contains (pt))
					return true;
			}
			return false;
		}


		/// <summary>
		/// Empty hooks for derived regions; the property bag calls InvalidateAll after every value
		/// change.
		/// </summary>
		public virtual void Invalidate()
		{}

		public virtual void InvalidateAll()
		{}
		#endregion

		#region screen size dep init
		/// <summary>
		/// Passes the target screen size to the titler; called during creation before the property
		/// list is read.
		/// </summary>
		public void SetScreenSize (Size screenSize)
		{
			tagSIZE sz;
			sz = new tagSIZE();
			sz.cx = screenSize.Width;
			sz.cy = screenSize.Height;
			Design.TargetSize = sz;
		}
		#endregion

		#region ISLTMTitleCallback implementation

		/// <summary>
		/// The explicit callback methods forward to public virtuals so derived regions can react to
		/// titler notifications.
		/// </summary>
		void ISLTMTitleCallback.OnPropertyValueChanged (int index)
		{
			OnPropertyValueChanged (index);
		}
		void ISLTMTitleCallback.OnPropertyInfoChanged (int index)
		{
			OnPropertyInfoChanged (index);
		}
		public virtual void OnPropertyValueChanged(int index)
		{
		}
		public virtual void OnPropertyInfoChanged(int index)
		{
		}
		#endregion

	}
}
