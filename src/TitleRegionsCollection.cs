using System;

namespace PritaRo
{

	/// <summary>
	/// A typed array-backed list of TitleRegionBase, from the same template as
	/// TitleObjectsCollection, with only the members that are called.
	/// </summary>
	[Serializable]
	public class TitleRegionsCollection
	{
		//
		// NOTE: This class is generated from Collection.cs template
		//

		//
		// private variables
		//
		private const int DEFAULT_CAPACITY = 4;
		
		private TitleRegionBase[] m_array;
		private int m_count = 0;

		[NonSerialized]
			private int m_version = 0;

		//
		// constructors for TitleRegionsCollection
		//
		public TitleRegionsCollection()
		{
			m_array = new TitleRegionBase[ DEFAULT_CAPACITY];
		}

		//
		// get number of elements actually contained in the TitleRegionsCollection
		//
		public virtual int Count
		{
			get { return m_count; }
		}

		//
		// gets the TitleRegionBase at the given index
		//
		public virtual TitleRegionBase this[int index]
		{
			get 
			{
				ValidateIndex( index); // throws
				return m_array[index]; 
			}
		}

		//
		// Add: appends a TitleRegionBase at the end
		// so that it becomes the last element in the TitleRegionsCollection
		//
		public virtual int Add( TitleRegionBase item)
		{ 
			if ( m_count == m_array.Length)
				EnsureCapacity( m_count + 1);
                
			m_array[m_count] = item;
			m_version++;

			return m_count++;
		}

		//
		// TitleRegionsCollection.Clear: resets the TitleRegionsCollection to its initial state
		//
		public virtual void Clear()
		{
			++m_version;
            
			m_array = new TitleRegionBase[ DEFAULT_CAPACITY];
			m_count = 0;
		}

		public interface ITitleRegionsCollectionEnumerator
		{
			bool MoveNext();
			TitleRegionBase Current { get; }
			void Reset();
		}

		#region TitleRegionsCollection_Enumerator
		//
		// TitleRegionsCollection.GetEnumerator
		//
		public virtual ITitleRegionsCollectionEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		//
		// TitleRegionsCollection.Enumerator: nested enumerator class
		//
		private class Enumerator: ITitleRegionsCollectionEnumerator
		{
			//
			// local variables
			//
			private TitleRegionsCollection m_collection;
			private int m_index;
			private int m_version;

			//
			// constructor
			//
			internal Enumerator( TitleRegionsCollection tc)
			{
				m_collection = tc;
				m_index = -1;
				m_version = tc.m_version;
			}

			//
			// gets the current element in the TitleRegionsCollection
			//
			public TitleRegionBase Current
			{
				get { return m_collection[m_index]; }
			}

			//
			// moves to the next element in the TitleRegionsCollection
			//
			public bool MoveNext()
			{
				if( m_version != m_collection.m_version)
					throw new System.InvalidOperationException("Collection was modified; enumeration operation may not execute.");
            
				++m_index;
				return ( m_index < m_collection.Count) ? true : false;
			}

			//
			// sets enumerator to its initial position
			//
			public void Reset()
			{
				m_index = -1;
			}
		}
		#endregion

		//
		// utility functions
		//
		private void ValidateIndex( int i)
		{
			if (i < 0 || i > m_count-1)
				throw new System.ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", i, "Specified argument was out of the range of valid values.");
		}

		private void EnsureCapacity( int min)
		{
			int newCapacity = ((m_array.Length == 0) ? DEFAULT_CAPACITY : m_array.Length * 2);
			if (newCapacity < min)
				newCapacity = min;
			TitleRegionBase[] temp = new TitleRegionBase[newCapacity];
			System.Array.Copy(m_array, temp, m_count);
			m_array = temp;
		}
	}
}
