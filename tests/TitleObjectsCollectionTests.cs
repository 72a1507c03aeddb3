/*
 * Tests the typed list of title objects: indexing, insertion, removal, growth, and enumerator
 * failure after a change. It also tests the Synchronized and ReadOnly wrappers, which act on the
 * list they wrap.
 */
using System;
using PritaRo.Example;
using Xunit;

namespace PritaRo.Tests
{
	public class TitleObjectsCollectionTests
	{
		/// <summary>
		/// The objects are bound to the project but never added to it.
		/// </summary>
		static TitleObjectBase[] Objects(TitleProject project, int n)
		{
			TitleObjectBase[] objs = new TitleObjectBase[n];
			for (int i = 0; i < n; i++)
				objs[i] = new TitleObject(project);
			return objs;
		}

		[Fact]
		public void AddInsertRemoveIndexAndGrow()
		{
			TitleObjectBase[] o = Objects(new TitleProject(), 6);
			TitleObjectsCollection list = new TitleObjectsCollection();
			Assert.Equal(0, list.Add(o[0]));
			Assert.Equal(1, list.Add(o[1]));
			// Insert at 0 shifts the others, and Insert at 3 equals Count and so appends, giving
			// o2, o0, o1, o3.
			list.Insert(0, o[2]);
			list.Insert(3, o[3]);
			list.Add(o[4]);
			Assert.Equal(5, list.Count);
			// Five items leave a capacity of 8.
			Assert.Equal(8, list.Capacity);
			Assert.Same(o[2], list[0]);
			Assert.Equal(3, list.IndexOf(o[3]));
			list.Remove(o[0]);
			Assert.Equal(new[] { o[2], o[1], o[3], o[4] }, Contents(list));
			Assert.False(list.Contains(o[0]));
			// Removing an absent item throws. Indexing or inserting at 5 with 4 items is out of
			// range, though inserting at Count was allowed.
			Assert.Throws<ArgumentException>(() => list.Remove(o[5]));
			Assert.Throws<ArgumentOutOfRangeException>(() => list[4]);
			Assert.Throws<ArgumentOutOfRangeException>(() => list.Insert(5, o[5]));
			list.AddRange(Objects(new TitleProject(), 20));
			Assert.Equal(24, list.Count);
			// Doubling 8 to 16 cannot hold 24 items, so capacity grows to exactly the needed
			// count.
			Assert.Equal(24, list.Capacity);
		}

		static TitleObjectBase[] Contents(TitleObjectsCollection list)
		{
			TitleObjectBase[] items = new TitleObjectBase[list.Count];
			int i = 0;
			foreach (TitleObjectBase t in list)
				items[i++] = t;
			return items;
		}

		[Fact]
		public void EnumeratorFailsAfterChange()
		{
			TitleObjectBase[] o = Objects(new TitleProject(), 3);
			TitleObjectsCollection list = new TitleObjectsCollection(o);
			TitleObjectsCollection.ITitleObjectsCollectionEnumerator e = list.GetEnumerator();
			Assert.True(e.MoveNext());
			Assert.Same(o[0], e.Current);
			// A change after the enumerator was made, even to an element it has not reached, makes
			// the next MoveNext throw.
			list.RemoveAt(2);
			Assert.Throws<InvalidOperationException>(() => e.MoveNext());
		}

		[Fact]
		public void WrappersForwardAndReadOnlyRefuses()
		{
			TitleObjectBase[] o = Objects(new TitleProject(), 3);
			TitleObjectsCollection list = new TitleObjectsCollection();
			TitleObjectsCollection sync = TitleObjectsCollection.Synchronized(list);
			TitleObjectsCollection ro = TitleObjectsCollection.ReadOnly(list);
			// Changes through the synchronized wrapper land in list and show through the read-only
			// wrapper.
			sync.Add(o[0]);
			sync.Insert(0, o[1]);
			Assert.True(sync.IsSynchronized);
			Assert.Equal(2, list.Count);
			Assert.Equal(new[] { o[1], o[0] }, Contents(ro));
			Assert.True(ro.IsReadOnly);
			// Every mutator of the read-only wrapper refuses, while reads such as Count still pass
			// through.
			Assert.Throws<NotSupportedException>(() => ro.Add(o[2]));
			Assert.Throws<NotSupportedException>(() => ro.Remove(o[0]));
			Assert.Throws<NotSupportedException>(() => ro.Clear());
			Assert.Throws<NotSupportedException>(() => ro[0] = o[2]);
			Assert.Equal(2, ro.Count);
			Assert.Throws<ArgumentNullException>(() => TitleObjectsCollection.ReadOnly(null));
		}
	}
}
