// Stand-in for the titler's COM type library (LogotypeLib): the interfaces, structs and enums
// that PritaRo calls, as plain C# types with only the called members.
using System;

namespace LogotypeLib
{
	/// <summary>
	/// Declares the library's structs, enums and interfaces as plain C# types. The three structs
	/// hold size, rectangle and point fields. MELVETROPropertyFlags values are bit flags that can
	/// be combined. The common-properties enum gives the property indexes of the name (0) and
	/// z-order (1).
	/// </summary>
	public struct tagSIZE
	{
		public int cx;
		public int cy;
	}

	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	public struct tagPOINT
	{
		public int x;
		public int y;
	}

	public enum MELVETROKnownTypes
	{
		MELVETRO_TYPE_INT32,
		MELVETRO_TYPE_INT64,
		MELVETRO_TYPE_DOUBLE,
		MELVETRO_TYPE_STRING,
		MELVETRO_TYPE_RECT,
		MELVETRO_TYPE_POINT,
		MELVETRO_TYPE_SIZE,
		MELVETRO_TYPE_FILE_NAME,
		MELVETRO_TYPE_COLOR,
		MELVETRO_TYPE_ENUM
	}

	[Flags]
	public enum MELVETROPropertyFlags
	{
		MELVETRO_PROP_MERGEABLE = 0x1,
		MELVETRO_PROP_NO_EDITOR = 0x2,
		MELVETRO_PROP_READ_ONLY = 0x4,
		MELVETRO_PROP_NO_DESIGN_EDIT = 0x8,
		MELVETRO_PROP_IS_TASK = 0x10,
		MELVETRO_PROP_HIDE_IN_DESIGN = 0x20,
		MELVETRO_PROP_INV_VISIBLE = 0x40,
		MELVETRO_PROP_NO_CHECK_RANGE = 0x80
	}

	public enum MELVETROCommonProporties
	{
		MELVETRO_COMMON_PROP_NAME = 0,
		MELVETRO_COMMON_PROP_ZORDER = 1
	}

	public struct MELVETROPropertyInfo
	{
		public string name;
		public string displayName;
		public MELVETROKnownTypes type;
		public string category;
		public string descr;
		public object defaultVal;
		public int index;
		public MELVETROPropertyFlags attributes;
		public object extra;
	}

	public interface ISLTMTitleCallback
	{
		void OnPropertyValueChanged(int index);
		void OnPropertyInfoChanged(int index);
	}

	public interface ISLTMTitleDesign
	{
		void Init(tagSIZE gridSize, ISLTMTitleCallback callback, int designMode);
		int PropertyCount { get; }
		MELVETROPropertyInfo GetPropertyInfo(int index);
		object get_Prop(int index);
		void set_Prop(int index, object value);
		string name { get; set; }
		int zOrder { get; set; }
		int zOrderBase { get; set; }
		string Description { get; set; }
		int AlignToGrid { get; set; }
		tagRECT Rect { get; set; }
		tagPOINT Location { get; set; }
		tagSIZE Size { get; set; }
		tagSIZE TargetSize { get; set; }
		void BeginInit();
		void EndInit();
	}

	public interface ISLTMTitleRunTime2
	{
		void Init(object target, object resourceHolder, int zOrder, int frameRate);
		void Uninit();
		string TaskName { get; }
		void LoadTask(string fileName);
		string GetFileMask();
		void GetTaskInfo(string fileName, out int loop, out int duration);
	}

	public interface IPritaRoAlpha
	{
	}

	public interface ISLTMTitleWrapper
	{
		void Init(tagSIZE gridSize, ISLTMTitleCallback callback, int designMode, ref Guid clsid);
	}
}
