/*
 * Tests TitleRegionBase: how a new region gets its design, property specs, rectangle and name, and
 * the z-orders Init hands to run-time titlers. It also tests the static ZOrderCollection, which
 * maps each claimed z-order to its region. That collection is shared by every project, so each
 * test disposes what it creates and later tests start with it empty.
 */
using System;
using System.Drawing;
using LogotypeLib;
using PritaRo.Example;
using SLTOOLKITLib;
using Xunit;

namespace PritaRo.Tests
{
	public class TitleRegionTests
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void NewRegionHasSpecsRectAndUniqueName(bool wrapped)
		{
			// A titler CLSID without its own design gets a StandInTitlerWrapper that records the
			// CLSID it wraps.
			Guid clsid = wrapped ? StandInTitlerWithoutDesign.CLSID : StandInTitler.CLSID;
			using (TitleProject project = new TitleProject())
			{
				TitleObject obj = Helpers.NewObject(project, clsid, clsid);
				TitleRegionBase region = obj[0];
				Assert.Equal(wrapped, region.Design is StandInTitlerWrapper);
				if (wrapped)
					Assert.Equal(clsid, ((StandInTitlerWrapper)region.Design).WrappedClsid);
				Assert.Equal(region.Design.PropertyCount, region.Properties.Properties.Count);
				for (int i = 0; i < region.Design.PropertyCount; i++)
				{
					// There is one spec per design property, in design order, so spec i carries
					// index i and that property's name.
					TitleProperties.TitlePropertySpec spec = (TitleProperties.TitlePropertySpec)region.Properties.Properties[i];
					Assert.Equal(i, spec.Index);
					Assert.Equal(region.Design.GetPropertyInfo(i).name, spec.Name);
				}
				Assert.Equal(new Rectangle(10, 20, 100, 50), region.Rect);
				Assert.Equal(new Point(10, 20), region.Location);
				Assert.Equal(new Size(100, 50), region.Size);
				Assert.Equal("Title", region.Name);
				Assert.Equal("Title_0", obj[1].Name);
				// The right and bottom edges lie outside: 10 + 100 = 110 fails, while 109 and 69
				// are the last pixels inside.
				Assert.True(region.Contains(new Point(109, 69)));
				Assert.False(region.Contains(new Point(110, 20)));
			}
		}

		[Fact]
		public void InitGivesSlotsAfterTheBaseAndTheFrameRate()
		{
			using (TitleProject project = new TitleProject())
			{
				TitleObject obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID, StandInTitler.CLSID);
				obj.ZOrderBase = 300;
				// Region 1 claims 302 itself.
				Helpers.Spec(obj[1], "ZOrder").Value = 302;
				StandInTitleTarget target = new StandInTitleTarget(720, 576);
				project.Init(target, target);
				int[] zOrders = new int[3];
				for (int i = 0; i < 3; i++)
				{
					StandInTitler titler = (StandInTitler)obj[i].IRunTime;
					zOrders[i] = titler.RunTimeZOrder;
					// The rate of 25 comes from the project's default standard, which is never set
					// here.
					Assert.Equal(25, titler.FrameRate);
					Assert.Same(target, titler.Target);
				}
				// Regions 0 and 2 take the free slots after base 300, skipping 302, so they get
				// 301 and 303. Region 1 reports 0 as its run-time z-order.
				Assert.Equal(new[] { 301, 0, 303 }, zOrders);
			}
		}

		[Fact]
		public void ZOrderPropertyClaimsAndFreesItsValue()
		{
			using (TitleProject project = new TitleProject())
			{
				TitleObject obj = Helpers.NewObject(project, StandInTitler.CLSID, StandInTitler.CLSID);
				Helpers.Spec(obj[0], "ZOrder").Value = 5;
				Assert.Same(obj[0], TitleRegionBase.ZOrderCollection[5]);
				// A taken value is refused with a message naming its holder, and the refused
				// region's design keeps 0.
				ArgumentException ex = Assert.Throws<ArgumentException>(() => Helpers.Spec(obj[1], "ZOrder").Value = 5);
				Assert.StartsWith("The z-order is already taken." + Environment.NewLine + "5 is held by Title.", ex.Message);
				Assert.Equal(0, obj[1].Design.zOrder);
				Helpers.Spec(obj[0], "ZOrder").Value = 6;
				// Moving to 6 frees 5, and setting 0 drops the claim entirely.
				Assert.Equal(new object[] { 6 }, new System.Collections.ArrayList(TitleRegionBase.ZOrderCollection.Keys).ToArray());
				Helpers.Spec(obj[0], "ZOrder").Value = 0;
				Assert.Empty(TitleRegionBase.ZOrderCollection);
				Helpers.Spec(obj[1], "ZOrder").Value = 8;
				// Disposing a region releases its claim.
				obj[1].Dispose();
				Assert.Empty(TitleRegionBase.ZOrderCollection);
			}
		}

		[Fact]
		public void DisposeAndClearFreeEverything()
		{
			TitleProject project = Helpers.LoadSample();
			// The sample project holds two claimed z-orders, one freed by disposing object 1 and
			// the other by disposing region 0 of object 0.
			Assert.Equal(2, TitleRegionBase.ZOrderCollection.Count);
			project[1].Dispose();
			Assert.Single(TitleRegionBase.ZOrderCollection);
			project[0][0].Dispose();
			Assert.Empty(TitleRegionBase.ZOrderCollection);
			project.Clear();
			project.Dispose();
			Helpers.LoadSample().Dispose();
			// Loading and disposing a whole project also leaves nothing claimed.
			Assert.Empty(TitleRegionBase.ZOrderCollection);
		}
	}
}
