using System.Xml;
using PritaRo;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PritaRo.Tests
{
	// The caller's part of the library: the concrete project and object classes.
	class TestProject : TitleProjectBase
	{
		protected override TitleObjectBase DeserializeTitleObject(XmlTextReader reader)
		{
			TestObject obj = new TestObject(this);
			obj.Deserialize(reader);
			return obj;
		}
	}

	class TestObject : TitleObjectBase
	{
		public TestObject(TitleProjectBase parent) : base(parent) { }

		protected override TitleRegionBase DeserializeRegion(XmlTextReader reader)
		{
			return new TitleRegionBase(true, this, reader);
		}
	}
}
