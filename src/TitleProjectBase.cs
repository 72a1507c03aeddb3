/*
 * Keeps a project's title objects in the collection the class itself inherits, so `Items` simply
 * returns `this`, together with the project's name, TV standard, screen size and frame rate. It
 * also hands out Z-order bases in steps of 100. The project reads and writes itself as one
 * `TitleProject` XML element. `LoadFromStream` clears the project, finds that element and calls
 * `Deserialize`, which hands each `Regions` node to the subclass's `DeserializeTitleObject`.
 * `SaveToStream` writes through `Serialize` and can then save each object's task beside
 * `fileName`.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using SLTOOLKITLib;
using ExtendedInterface.Localization;


namespace PritaRo
{
	abstract public class TitleProjectBase : TitleObjectsCollection, IDisposable
	{
		public static  Guid CLSID_ExternalWrapper=new  Guid("810AF393-4D93-4fc3-AE84-7B872BD90855");

		protected bool disposed;

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the `disposing` path touches `Items`, and `Items.Clear()` reaches the `Clear`
		/// override below, which disposes every object. `disposed` is set on every call, so a
		/// second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if(disposing)
				{
					Items.Clear();
				}
			}
			disposed = true;
		}

		~TitleProjectBase()
		{
			Dispose(false);
		}

		#endregion

	
		#region Collection

		/// <summary>
		/// Returns the project itself, so calls made through `Items` dispatch to this class's
		/// overrides, such as `Clear`.
		/// </summary>
		public TitleObjectsCollection Items
		{
			get
			{
				return this;
			}
		}	

		#endregion	

		#region Properties

		string fileName;
		string _name;
		Size _screenSize;
		EStandard standart;
		double _frameRate;


		[Browsable(false)]
		[DefaultValue("")]
		virtual public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}
	
		[Browsable(false)]
		virtual public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name=value;
			}
		}		
	
		[Browsable(false)]
		virtual public Size GridSize
		{
			get
			{
				// Read-only; comes from the `TitleRegionBase` alignment defaults, not from
				// anything stored in the project.
				return new Size(TitleRegionBase.defAlignX,TitleRegionBase.defAlignY);
			}
		}		



		[Browsable(false)]
		virtual public Size ScreenSize
		{
			get
			{
				return _screenSize;
			}
			set
			{
				_screenSize=value;
			}
		}

		[Browsable(false)]
		public int DX
		{
			get
			{
				return ScreenSize.Width;
			}
		}

		
		[Browsable(false)]
		public int DY
		{
			get
			{
				return ScreenSize.Height;
			}
		}
		
		[Browsable(false)]
		virtual public EStandard Standard
		{
			get
			{
				return standart;
			}
			set
			{
				// Only the four listed standards set `ScreenSize` and `FrameRate`. Any other
				// value, such as `Unknown`, leaves both unchanged, so the caller must set them
				// afterwards, as `Deserialize` does.
				standart=value;
				switch(standart)
				{
					case EStandard.PAL720x576:
					ScreenSize=new Size(720,576);
					FrameRate=25.0;
					break;
					case EStandard.NTSC720x480:
					ScreenSize=new Size(720,480);
					FrameRate=29.970;
					break;
					case EStandard.PALHALF352x576:
					ScreenSize=new Size(352,576);
					FrameRate=25.0;
					break;
					case EStandard.NTSCHALF352x480:
					ScreenSize=new Size(352,480);
					FrameRate=29.970;
					break;

				}
			}
		}

		[Browsable(false)]
		virtual public double FrameRate
		{
			get
			{
				return _frameRate;
			}
			set
			{
				_frameRate=value;
			}
		}

        // Used in Zуorder compare and determine new region Zorder
        private int _lastZOrderBase = 0;
        public virtual int LastZOrderBase
        {
            get { return _lastZOrderBase; }
        }

        // Reset Z order used from title regions and title row items
        protected virtual void ResetZOrderBase()
        {
            _lastZOrderBase = 0;
        }

        /// <summary>
        /// Проверяет Z-order уникальность:
        /// если обнаруживает шаблонный элемент с таким же Z-order или элемент, что располагается в пределах +- 50
        /// </summary>
        /// <param name="zOrder"></param>
        /// <returns>True - если элементов с таким же или близким zOrder не обнаружено</returns>
        public bool CheckUniqueZOrder(int zOrder)
        {
            foreach (TitleObjectBase obj in Items)
            {
                int zOrderBase = obj.ZOrderBase;
                // Objects whose `ZOrderBase` is 0 are ignored, and the window is open at both
                // ends. With an object at 100, any value from 51 to 149 is rejected, while 50 and
                // 150 pass.
                if (zOrderBase != 0 && zOrder > zOrderBase - 50 && zOrder < zOrderBase + 50) return false;
            }
            return true;
        }

        /// <summary>
        /// возвращает уникальный Z-order для нового элемента шаблона
        /// </summary>
        /// <returns></returns>
        public virtual int GetZOrderBaseAuto()
        {
            while (!CheckUniqueZOrder(_lastZOrderBase)) _lastZOrderBase += 100; // if object with same zOrder exists

            // The loop above steps the counter by 100 until the value is free. With objects at 100
            // and 200 and the counter at 100, it rejects 100 and 200 and accepts 300. The method
            // returns 300 and leaves the counter at 400.
            int newZOrder = _lastZOrderBase;
            _lastZOrderBase += 100;

            return newZOrder;
        }  


		public virtual void Init(ISLTitleTarget iTitleTarget, ISLResourceHolder iResourceHolder)
		{
			CTargetParams tp=iTitleTarget.GetTargetParams();
			// The target must have exactly the project's screen dimensions, otherwise a localized
			// `ExternalException` is thrown before the Z-order counter is reset.
			if(tp.m_DX!=DX || tp.m_DY!=DY)
			{
                String strErr = LocalizationManager.Inst.Format(typeof(TitleProjectBase), "InvalidTargetParam", Environment.NewLine, DX, DY, tp.m_DX, tp.m_DY);
                throw new ExternalException(strErr);
			}

		    ResetZOrderBase();


		}

		/// <summary>
		/// Accepts every name, whatever the arguments.
		/// </summary>
		virtual public bool IsUniqueName(string name,TitleRegionBase region)
		{
			return true;
		}

		virtual public bool IsUniqueObjectName(string name,TitleObjectBase titleObject)
		{
			foreach(TitleObjectBase tObj in Items)
			{
				if(tObj.Name == name)
				{
					// A name match counts as a clash unless the match is `titleObject` itself.
					// When `titleObject` is null, any match is a clash, which suits checking a
					// name for a new object.
					if(titleObject == null || tObj!=titleObject)
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Always false; assignments are ignored.
		/// </summary>
		virtual public bool Preview
		{
			get
			{
				return false;
			}
			set
			{
			}
		}


		#endregion

		public override void Clear()
		{
			// Each object is disposed before `base.Clear` drops the array. The `TitleRegionBase`
			// counter and the Z-order counter are reset too, so a reloaded project numbers again
			// from the start.
			foreach(TitleObjectBase t in Items)
				t.Dispose();
			base.Clear();
			TitleRegionBase.ResetCount();
            _lastZOrderBase = 0;  // Reset Z order used from regions and title row items
		}

		public static string GetProjectExtension()
		{
            return LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "ProjectExtension");			
		}

		#region Serializing

		const string strRootNode ="TitleProject";

		public const string strCountXMLAttr ="count";
		public const string strSizeXMLAttr ="size";
		public const string strNameXMLAttr ="name";

		public void Deserialize(XmlTextReader reader)
		{
			int count=-1;
			if(reader[strCountXMLAttr]==null)
			{
				String strErrorString = LocalizationManager.Inst.Format(typeof(TitleProjectBase), "XMLAttributeIsMissing", strCountXMLAttr, strRootNode);
				throw new XmlException(strErrorString,null,reader.LineNumber,reader.LinePosition);
			}
			// Allows surrounding whitespace and a sign. A bad or oversized number raises
			// `FormatException` or `OverflowException`, which `LoadFromStream` rethrows as
			// `XmlException`.
			count=int.Parse(reader[strCountXMLAttr],
				NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowLeadingSign);
			
			if(reader[strSizeXMLAttr]==null)
			{
				String strErrorString = LocalizationManager.Inst.Format(typeof(TitleProjectBase), "XMLAttributeIsMissing", strSizeXMLAttr, strRootNode);
				throw new XmlException(strErrorString,null,reader.LineNumber,reader.LinePosition);
			}
			SizeConverter sc= new SizeConverter();
			Size sz=(Size)sc.ConvertFromInvariantString(reader[strSizeXMLAttr]);
			if(sz.Width==720 && sz.Height==576)
			{
				// `Standard` is set before anything else so that its setter fills in the size and
				// rate. For an unmatched size the setter changes nothing, so the size is taken as
				// read and the rate is set to 25.
				Standard=EStandard.PAL720x576;
			}
			else if(sz.Width==720 && sz.Height==480)
			{
				Standard=EStandard.NTSC720x480;
			}
			else if(sz.Width==352 && sz.Height==576)
			{
				Standard=EStandard.PALHALF352x576;
			}
			else if(sz.Width==352 && sz.Height==480)
			{
				Standard=EStandard.NTSCHALF352x480;
			}
			else
			{
				Standard=EStandard.Unknown;
				ScreenSize=sz;
				FrameRate=25.0;
			}

			if(reader[strNameXMLAttr]!=null)
			{
				Name=reader[strNameXMLAttr];
			}

			int orgDepth=reader.Depth;

			int regCount=0;

			// Reading stops once the reader is back at the root's depth, which is the closing
			// `TitleProject` tag. A node named `Regions` at any deeper level becomes one object.
			while(reader.Read() && reader.Depth != orgDepth)
			{
					if(reader.Name=="Regions")
					{
						Items.Add(this.DeserializeTitleObject(reader));
						regCount++;
					}
			}

			// The declared count must equal the number of `Regions` nodes actually read.
			if(count!=regCount)
			{
				String strErrorString = LocalizationManager.Inst.Format(typeof(TitleProjectBase), "XMLAttributeCountWrong", strCountXMLAttr, strRootNode);
                throw new XmlException(strErrorString, null, reader.LineNumber, reader.LinePosition);
			}


		}


        virtual public void LoadFromStream (Stream stream)
        {
            // Clearing first means a failed load leaves the project empty or only partly filled,
            // not in its earlier state.
            Clear();
            XmlTextReader reader = null;

            try
            {
                reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == strRootNode)
                        {
                            this.Deserialize(reader);
                            break;
                        }
                    }
                }

                // A stream with no `TitleProject` element, or one declaring and holding zero
                // regions, ends up here and is rejected as a bad project file.
                if (Items.Count == 0)
                {
                    throw new XmlException(LocalizationManager.Inst.GetString(typeof(TitleObjectBase), "BadProjectFile"));
                }
            }
            catch (System.FormatException e)
            {
                throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
            }
            catch (System.OverflowException e)
            {
                throw new XmlException(e.Message, e, reader.LineNumber, reader.LinePosition);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }


		#region IXmlSerializable Members

		// serialize interface
		public void Serialize(XmlWriter xmlWr)
		{
			xmlWr.WriteStartElement(strRootNode);
			
			// The count is written from `Items.Count`, so a saved file passes the count check in
			// `Deserialize`. The size uses the same invariant `SizeConverter` format that is
			// parsed on load.
			xmlWr.WriteAttributeString(strCountXMLAttr,Items.Count.ToString());

			SizeConverter sc=new SizeConverter();
			xmlWr.WriteAttributeString(strSizeXMLAttr,sc.ConvertToInvariantString(ScreenSize));

			xmlWr.WriteAttributeString(strNameXMLAttr,Name);

			foreach(TitleObjectBase t in Items)
				t.Serialize(xmlWr,false);

			xmlWr.WriteEndElement();

		}


		abstract protected TitleObjectBase DeserializeTitleObject(XmlTextReader reader);

		#endregion

		public void SaveTasks(string rootFileName)
		{
			foreach (TitleObjectBase t in Items)
			{
				// Only objects whose `Count` is above 1 get a task saved.
				if (t.Count > 1)
				{
					t.SaveTask(rootFileName);
				}
			}	
		}


		virtual public void SaveToStream(Stream stream,bool saveTasks,string fileName)
		{
			XmlTextWriter xmlWr = null;
			
			try
			{
				// Writes UTF-16 with a standalone declaration, indented by 4 spaces.
				xmlWr = new XmlTextWriter(stream,Encoding.Unicode);
				xmlWr.Formatting = Formatting.Indented;
				xmlWr.Indentation = 4;

				xmlWr.WriteStartDocument(true);

				Serialize(xmlWr); 

				xmlWr.WriteEndDocument();

			}
			finally
			{
				if(xmlWr!=null)
				{
					xmlWr.Flush();
					// The capacity must be trimmed after `Flush` and before `Close`. Closing the
					// `XmlTextWriter` also closes the stream, and the capacity of a closed
					// `MemoryStream` can no longer be set.
					if(stream is MemoryStream)
					{
						((MemoryStream)stream).Capacity=(int)stream.Length;
					}
					xmlWr.Close();
				}
			} 

			// Tasks are saved only after the project XML has been fully written, and only when
			// asked and given a non-empty file name.
			if (saveTasks && fileName!=null && fileName!=string.Empty)
			{
				this.SaveTasks(fileName);
			}

		}
		#endregion

	}

}
