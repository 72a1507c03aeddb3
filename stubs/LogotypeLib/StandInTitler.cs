// Stand-in for the titler COM server, which is a renderer and is not rebuilt here. It renders
// nothing: it keeps its properties in one table, served by PropertyCount, GetPropertyInfo,
// get_Prop and set_Prop, and records what its runtime side is given.
// Its task files are plain text, one frame a line: a first line "loop" makes a loop, "loop-open"
// a loop with no set duration, and the duration is the number of the other lines.
// Register maps the stand-ins' CLSIDs to them in Mono's CLSID cache, as registering the COM
// server does on Windows, so that Type.GetTypeFromCLSID finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LogotypeLib
{
	public class StandInTitler : ISLTMTitleDesign, ISLTMTitleRunTime2, IPritaRoAlpha
	{
		public static readonly Guid CLSID = new Guid("2f93a1aa-fefb-49c4-8ae0-d5d8d5298478");

		const int HResultFileNotFound = unchecked((int)0x80070002);
		const string TaskFilter = "Frame lists (*.txt)|*.txt|All files (*.*)|*.*";
		const int RectIndex = 2;
		const int FileNameIndex = 10;

		static int count = 0;

		static MELVETROPropertyInfo[] table =
		{
			Info("Name", MELVETROKnownTypes.MELVETRO_TYPE_STRING, "Title", 0, null),
			Info("ZOrder", MELVETROKnownTypes.MELVETRO_TYPE_INT32, 0, 0, new int[] { 0, 1000000 }),
			Info("Rect", MELVETROKnownTypes.MELVETRO_TYPE_RECT, new int[] { 0, 0, 0, 0 }, 0, null),
			Info("Opacity", MELVETROKnownTypes.MELVETRO_TYPE_INT32, 100, MELVETROPropertyFlags.MELVETRO_PROP_MERGEABLE, new int[] { 0, 100 }),
			Info("Duration", MELVETROKnownTypes.MELVETRO_TYPE_INT64, 0L, 0, new long[] { 0, 1000000000 }),
			Info("Speed", MELVETROKnownTypes.MELVETRO_TYPE_DOUBLE, 1.0, 0, new double[] { 0.0, 10.0 }),
			Info("ShadowOffset", MELVETROKnownTypes.MELVETRO_TYPE_POINT, new int[] { 0, 0 }, 0, null),
			Info("TextureSize", MELVETROKnownTypes.MELVETRO_TYPE_SIZE, new int[] { 0, 0 }, 0, null),
			Info("TextColor", MELVETROKnownTypes.MELVETRO_TYPE_COLOR, -1, 0, null),
			Info("Align", MELVETROKnownTypes.MELVETRO_TYPE_ENUM, 0, 0, new string[] { "Left", "Center", "Right" }),
			Info("FileName", MELVETROKnownTypes.MELVETRO_TYPE_FILE_NAME, "", MELVETROPropertyFlags.MELVETRO_PROP_IS_TASK, TaskFilter),
			Info("Version", MELVETROKnownTypes.MELVETRO_TYPE_STRING, "1.0", MELVETROPropertyFlags.MELVETRO_PROP_READ_ONLY, null),
			Info("Note", MELVETROKnownTypes.MELVETRO_TYPE_STRING, "", MELVETROPropertyFlags.MELVETRO_PROP_HIDE_IN_DESIGN, null)
		};

		static MELVETROPropertyInfo Info(string name, MELVETROKnownTypes type, object defaultVal,
			MELVETROPropertyFlags flags, object extra)
		{
			MELVETROPropertyInfo info = new MELVETROPropertyInfo();
			info.name = name;
			info.displayName = name;
			info.type = type;
			info.category = "Title";
			info.descr = "The title's " + name + ".";
			info.defaultVal = defaultVal;
			info.index = count++;
			info.attributes = flags;
			info.extra = extra;
			return info;
		}

		/// <summary>
		/// Maps the stand-ins' CLSIDs, and wrapperClsid to the stand-in wrapper, in Mono's cache.
		/// </summary>
		public static void Register(Guid wrapperClsid)
		{
			FieldInfo field = typeof(Type).Assembly.GetType("System.RuntimeType")
				.GetField("clsid_types", BindingFlags.Static | BindingFlags.NonPublic);
			Dictionary<Guid, Type> types = (Dictionary<Guid, Type>)field.GetValue(null);
			if (types == null)
			{
				types = new Dictionary<Guid, Type>();
				field.SetValue(null, types);
			}
			types[CLSID] = typeof(StandInTitler);
			types[StandInTitlerWithoutDesign.CLSID] = typeof(StandInTitlerWithoutDesign);
			types[wrapperClsid] = typeof(StandInTitlerWrapper);
		}

		readonly object[] values = new object[table.Length];
		ISLTMTitleCallback callback;

		public StandInTitler()
		{
			for (int i = 0; i < table.Length; i++)
			{
				Array array = table[i].defaultVal as Array;
				values[i] = array != null ? array.Clone() : table[i].defaultVal;
			}
		}

		#region ISLTMTitleDesign

		public void Init(tagSIZE gridSize, ISLTMTitleCallback callback, int designMode)
		{
			this.callback = callback;
		}

		public int PropertyCount { get { return table.Length; } }

		public MELVETROPropertyInfo GetPropertyInfo(int index)
		{
			return table[index];
		}

		public object get_Prop(int index)
		{
			return values[index];
		}

		public void set_Prop(int index, object value)
		{
			values[index] = value;
			if (callback != null)
				callback.OnPropertyValueChanged(index);
		}

		public string name
		{
			get { return (string)get_Prop((int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_NAME); }
			set { set_Prop((int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_NAME, value); }
		}

		public int zOrder
		{
			get { return (int)get_Prop((int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_ZORDER); }
			set { set_Prop((int)MELVETROCommonProporties.MELVETRO_COMMON_PROP_ZORDER, value); }
		}

		public int zOrderBase { get; set; }
		public string Description { get; set; } = "Stand-in titler";
		public int AlignToGrid { get; set; }
		public tagSIZE TargetSize { get; set; }

		// The region's rectangle is the Rect property, held as {x, y, width, height}.
		int[] xywh { get { return (int[])get_Prop(RectIndex); } }

		public tagRECT Rect
		{
			get
			{
				tagRECT rect = new tagRECT();
				rect.left = xywh[0];
				rect.top = xywh[1];
				rect.right = xywh[0] + xywh[2];
				rect.bottom = xywh[1] + xywh[3];
				return rect;
			}
			set { set_Prop(RectIndex, new int[] { value.left, value.top, value.right - value.left, value.bottom - value.top }); }
		}

		public tagPOINT Location
		{
			get
			{
				tagPOINT pt = new tagPOINT();
				pt.x = xywh[0];
				pt.y = xywh[1];
				return pt;
			}
			set { set_Prop(RectIndex, new int[] { value.x, value.y, xywh[2], xywh[3] }); }
		}

		public tagSIZE Size
		{
			get
			{
				tagSIZE sz = new tagSIZE();
				sz.cx = xywh[2];
				sz.cy = xywh[3];
				return sz;
			}
			set { set_Prop(RectIndex, new int[] { xywh[0], xywh[1], value.cx, value.cy }); }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		#endregion

		#region ISLTMTitleRunTime2

		public object Target { get; private set; }
		public object ResourceHolder { get; private set; }
		public int RunTimeZOrder { get; private set; }
		public int FrameRate { get; private set; }

		public void Init(object target, object resourceHolder, int zOrder, int frameRate)
		{
			Target = target;
			ResourceHolder = resourceHolder;
			RunTimeZOrder = zOrder;
			FrameRate = frameRate;
		}

		public void Uninit()
		{
			Target = null;
			ResourceHolder = null;
			RunTimeZOrder = 0;
			FrameRate = 0;
		}

		public string TaskName
		{
			get { return (string)get_Prop(FileNameIndex); }
		}

		public void LoadTask(string fileName)
		{
			if (fileName != String.Empty && !File.Exists(fileName))
				throw new COMException("The task file does not exist: " + fileName, HResultFileNotFound);
			set_Prop(FileNameIndex, fileName);
		}

		public string GetFileMask()
		{
			return TaskFilter;
		}

		public void GetTaskInfo(string fileName, out int loop, out int duration)
		{
			if (!File.Exists(fileName))
				throw new COMException("The task file does not exist: " + fileName, HResultFileNotFound);
			string[] lines = File.ReadAllLines(fileName);
			loop = 0;
			if (lines.Length > 0 && lines[0] == "loop")
				loop = 1;
			else if (lines.Length > 0 && lines[0] == "loop-open")
				loop = 2;
			duration = loop == 0 ? lines.Length : lines.Length - 1;
		}

		#endregion
	}

	/// <summary>
	/// Stand-in for the external wrapper: a titler like the first, that also keeps the CLSID of the
	/// titler it hosts.
	/// </summary>
	public class StandInTitlerWrapper : StandInTitler, ISLTMTitleWrapper
	{
		public Guid WrappedClsid { get; private set; }

		public void Init(tagSIZE gridSize, ISLTMTitleCallback callback, int designMode, ref Guid clsid)
		{
			Init(gridSize, callback, designMode);
			WrappedClsid = clsid;
		}
	}

	/// <summary>
	/// Stand-in for a titler without ISLTMTitleDesign, which is hosted in the external wrapper.
	/// </summary>
	public class StandInTitlerWithoutDesign
	{
		public static readonly Guid CLSID = new Guid("4a0b9030-584c-4bf4-bec2-6b02b4952466");
	}
}
