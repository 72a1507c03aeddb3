/*
 * Checks how a region's property bag appears through TypeDescriptor and a PropertyGrid. In a
 * region from Helpers.NewObject every property but Note is listed with its category, description,
 * converter and editor, and values written through a descriptor reach region.Design. In a region
 * built with false, every property is listed and all of them are read-only.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using LogotypeLib;
using PritaRo.Example;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
	public class PropertyBagTests
	{
		[Fact]
		public void DesignModeBagListsBrowsablePropertiesAndWritesThroughThem()
		{
			using (TitleProject project = new TitleProject())
			{
				TitleRegionBase region = Helpers.NewObject(project, StandInTitler.CLSID)[0];
				PropertyDescriptorCollection props = TypeDescriptor.GetProperties(region.Properties);
				// One fewer than the titler reports, because Note is the one left out.
				Assert.Equal(region.Design.PropertyCount - 1, props.Count);
				Assert.Null(props["Note"]);
				PropertyDescriptor opacity = props["Opacity"];
				Assert.Equal(typeof(int), opacity.PropertyType);
				Assert.Equal("Title", opacity.Category);
				Assert.Equal("The title's Opacity.", opacity.Description);
				Assert.Equal(100, opacity.GetValue(region.Properties));
				Assert.Equal("Title", props["Name"].GetValue(region.Properties));
				Assert.True(props["Version"].IsReadOnly);
				Assert.False(opacity.IsReadOnly);
				Assert.True(((MergablePropertyAttribute)opacity.Attributes[typeof(MergablePropertyAttribute)]).AllowMerge);
				Assert.NotNull(props["FileName"].Attributes[typeof(TitleFileNameFilterAttribute)]);
				Assert.Equal("TitleDoubleConverter", props["Speed"].Converter.GetType().Name);
				Assert.Equal("TitleDoubleEditor", props["Speed"].GetEditor(typeof(UITypeEditor)).GetType().Name);
				Assert.Equal("TitleFileNameEditor", props["FileName"].GetEditor(typeof(UITypeEditor)).GetType().Name);
				Assert.Equal("TitleEnumConverter", props["Align"].Converter.GetType().Name);

				opacity.SetValue(region.Properties, 40);
				// The write reaches region.Design at Opacity's index, 3.
				Assert.Equal(40, region.Design.get_Prop(3));
				// 101 is over the range 0 to 100; the message names the region, Title, and the
				// property, and the earlier 40 is kept.
				ArgumentOutOfRangeException ex = Assert.Throws<ArgumentOutOfRangeException>(() => opacity.SetValue(region.Properties, 101));
				Assert.StartsWith("Title: The value is out of range." + Environment.NewLine + "Opacity: 101 is not between 0 and 100.", ex.Message);
				Assert.Equal(40, opacity.GetValue(region.Properties));

				using (PropertyGrid grid = new PropertyGrid())
				{
					grid.SelectedObject = region.Properties;
					GridItem root = grid.SelectedGridItem;
					// Walks up to the grid's root; every listed property must sit under its first
					// category.
					while (root.Parent != null)
						root = root.Parent;
					Assert.Equal(props.Count, root.GridItems[0].GridItems.Count);
				}
			}
		}

		[Fact]
		public void RunModeShowsEveryPropertyReadOnly()
		{
			using (TitleProject project = new TitleProject())
			{
				TitleObject obj = Helpers.NewObject(project);
				// Built with false and added to the object by hand, rather than made through
				// Helpers.NewObject.
				TitleRegionBase region = new TitleRegionBase(false, obj, StandInTitler.CLSID, new System.Drawing.Rectangle(0, 0, 10, 10));
				obj.Add(region);
				PropertyDescriptorCollection props = TypeDescriptor.GetProperties(region.Properties);
				Assert.Equal(region.Design.PropertyCount, props.Count);
				foreach (PropertyDescriptor prop in props)
					Assert.True(prop.IsReadOnly, prop.Name);
			}
		}
	}
}
