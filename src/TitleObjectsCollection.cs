using System;

namespace PritaRo
{

	/// <summary>
	/// A typed array-backed list. m_count holds the used slots, and m_version changes on every
	/// change so that open enumerators can fail fast.
	/// </summary>
	[Serializable]
	public class TitleObjectsCollection: System.Collections.IList, System.Collections.ICollection, 
		System.Collections.IEnumerable, ICloneable
	{
		//
		// NOTE: This class is generated from Collection.cs template
		//
		protected enum Tag {Default}


		//
		// private variables
		//
		private const int DEFAULT_CAPACITY = 4;
		
		private TitleObjectBase[] m_array;

		//
		// creates a thread-safe version of TitleObjectsCollection
		//
		public static TitleObjectsCollection Synchronized( TitleObjectsCollection list)
		{           
			if( list == null)
				throw new ArgumentNullException( "list");
            return new SyncTitleObjectsCollection( list);
		}

		//
		// creates a read-only TitleObjectsCollection
		//
		public static TitleObjectsCollection ReadOnly( TitleObjectsCollection list)
		{
			if( list == null)
				throw new ArgumentNullException( "list");
			return new ReadOnlyTitleObjectsCollection( list);
		}

		//
		// private variables
		//
		private int m_count = 0;

		[NonSerialized]
			private int m_version = 0;

		//
		// constructors for TitleObjectsCollection
		//
		public TitleObjectsCollection()
		{
			m_array = new TitleObjectBase[ DEFAULT_CAPACITY];
		}

		public TitleObjectsCollection( int capacity)
		{
			m_array = new TitleObjectBase[ capacity];
		}

		public TitleObjectsCollection( TitleObjectsCollection c)
		{
			m_array = new TitleObjectBase[ c.Count];
			AddRange( c);
		}

		public TitleObjectsCollection( TitleObjectBase[] a)
		{
			m_array = new TitleObjectBase[ a.Length];
			AddRange( a);
		}

		/// <summary>
		/// Used only by the wrapper subclasses. They keep no array of their own and forward every
		/// member they override to the wrapped list.
		/// </summary>
		protected TitleObjectsCollection( Tag t)
		{
			m_array = null;
		}

		//
		// get number of elements actually contained in the TitleObjectsCollection
		//
		public virtual int Count
		{
			get { return m_count; }
		}

		//
		// copy TitleObjectsCollection to one-dimension array
		//
		public virtual void CopyTo( TitleObjectBase[] array)
		{
			this.CopyTo( array, 0);
		}

		public virtual void CopyTo( TitleObjectBase[] array, int start)
		{
			// GetUpperBound(0)+1 is the array length. For example, 3 items starting at index 8
			// need a length of at least 11.
			if ( m_count > array.GetUpperBound(0) + 1 - start)
				throw new System.ArgumentException("Destination array was not long enough.");
            
			System.Array.Copy( m_array, 0, array, start, m_count);
		}

		//
		// determine if TitleObjectsCollection is synchronized (i.e., thread-safe)
		//
		public virtual bool IsSynchronized
		{
			get { return m_array.IsSynchronized; }
		}

		//
		// returns object to be used for synchronization
		//
		public virtual object SyncRoot
		{
			get { return m_array.SyncRoot; }
		}

		//
		// gets or sets the TitleObjectBase at the given index
		//
		public virtual TitleObjectBase this[int index]
		{
			get 
			{
				ValidateIndex( index); // throws
				return m_array[index]; 
			}
			set
			{
				ValidateIndex( index); // throws
				++m_version; 
				m_array[index] = value; 
			}
		}

		//
		// Add: appends a TitleObjectBase at the end
		// so that it becomes the last element in the TitleObjectsCollection
		//
		public virtual int Add( TitleObjectBase item)
		{ 
			if ( m_count == m_array.Length)
				EnsureCapacity( m_count + 1);
                
			m_array[m_count] = item;
			m_version++;

			// Returns the index of the new item, which is its position before the count grows.
			return m_count++;
		}

		//
		// TitleObjectsCollection.Contains: determines if TitleObjectBase is in the TitleObjectsCollection
		//
		public virtual bool Contains( TitleObjectBase item)
		{
			for ( int i=0; i != m_count; ++i)
				if ( m_array[i].Equals( item))
					return true;
			return false;
		}

		//
		// TitleObjectsCollection.Clear: resets the TitleObjectsCollection to its initial state
		//
		public virtual void Clear()
		{
			++m_version;
            
			// Drops the old array rather than clearing it, so capacity goes back to 4.
			m_array = new TitleObjectBase[ DEFAULT_CAPACITY];
			m_count = 0;
		}

		//
		// TitleObjectsCollection.Clone: returns a duplicate TitleObjectsCollection
		//
		public virtual object Clone()
		{
			// A shallow copy: both lists then refer to the same TitleObjectBase instances.
			TitleObjectsCollection newColl = new TitleObjectsCollection( m_count);
			System.Array.Copy( m_array, 0, newColl.m_array, 0, m_count);
			newColl.m_count = m_count;
			newColl.m_version = m_version;
			return newColl;
		}

		//
		// TitleObjectsCollection.IndexOf: returns the index of the given TitleObjectBase
		//
		public virtual int IndexOf( TitleObjectBase item)
		{
			for ( int i=0; i != m_count; ++i)
				if ( m_array[i].Equals( item))
					return i;
			return -1;
		}

		//
		// TitleObjectsCollection.Insert: inserts an element into the TitleObjectsCollection at the given index
		//
		public virtual void Insert( int index, TitleObjectBase item)
		{
			// Index may equal Count, which appends at the end.
			ValidateIndex( index, true); // throws
            
			if ( m_count == m_array.Length)
				EnsureCapacity( m_count + 1);
            	
			if ( index < m_count)
			{
				System.Array.Copy( m_array, index, m_array, index + 1, m_count - index);
			}
             
			m_array[index] = item;
			m_count++;
			m_version++;
		}

		//
		// TitleObjectsCollection.Remove: removes a TitleObjectBase from the TitleObjectsCollection
		//
		public virtual void Remove( TitleObjectBase item)
		{
			int i = IndexOf( item);
			if ( i < 0)
				throw new System.ArgumentException("Cannot remove the specified item because it was not found in the specified Collection.");

			// The version is raised here and again in RemoveAt. Any change in the number is enough
			// to stop enumerators.
			++m_version;
			RemoveAt(i);
		}

		//
		// TitleObjectsCollection.RemoveAt: removes the element at the specific index
		//
		public virtual void RemoveAt( int index)
		{
			ValidateIndex( index); // throws
            
			m_count--;

			if( index < m_count)
			{
				System.Array.Copy( m_array, index + 1, m_array, index, m_count - index);            
			}

			// Clears the freed last slot so the array no longer refers to the removed object.
			m_array[m_count] = null;

			m_version++;
									
		}

		//
		// TitleObjectsCollection.IsFixedSize: determines if the TitleObjectsCollection can contain a fixed number of elements
		//
		public virtual bool IsFixedSize 
		{
			get { return false; }
		}

		//
		// TitleObjectsCollection.IsReadOnly: determines if the TitleObjectsCollection is read-only
		//
		public virtual bool IsReadOnly 
		{
			get { return false; }
		}

		public interface ITitleObjectsCollectionEnumerator
		{
			bool MoveNext();
			TitleObjectBase Current { get; }
			void Reset();
		}

		#region TitleObjectsCollection_Enumerator
		//
		// TitleObjectsCollection.GetEnumerator
		//
		public virtual ITitleObjectsCollectionEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)GetEnumerator();
		}

		//
		// TitleObjectsCollection.Enumerator: nested enumerator class
		//
		private class Enumerator: System.Collections.IEnumerator, ITitleObjectsCollectionEnumerator
		{
			//
			// local variables
			//
			private TitleObjectsCollection m_collection;
			private int m_index;
			private int m_version;

			//
			// constructor
			//
			internal Enumerator( TitleObjectsCollection tc)
			{
				m_collection = tc;
				m_index = -1;
				m_version = tc.m_version;
			}

			//
			// For the IEnumerator interface: gets the current element in the TitleObjectsCollection
			//
			public TitleObjectBase Current
			{
				get { return m_collection[m_index]; }
			}

			//
			// For the IEnumerator interface: moves to the next element in the TitleObjectsCollection
			//
			public bool MoveNext()
			{
				// Only MoveNext checks the version. Current reads through the indexer, which
				// throws ArgumentOutOfRangeException if items were removed.
				if( m_version != m_collection.m_version)
					throw new System.InvalidOperationException("Collection was modified; enumeration operation may not execute.");
            
				++m_index;
				return ( m_index < m_collection.Count) ? true : false;
			}

			//
			// For the IEnumerator interface: sets enumerator to its initial position
			//
			public void Reset()
			{
				m_index = -1;
			}
		
			// For the IEnumerator interface: gets the current element in the TitleObjectsCollection
			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}
		}
		#endregion

		//
		// TitleObjectsCollection.Capacity: if newly assigned value is 
		// larger than capacity, change it to the new value, else if new value 
		// is 0, then change the capacity to equal Count
		//
		public virtual int Capacity
		{

			get { return m_array.Length; }

			set
			{
				// Capacity never drops below Count, and setting it to 0 on an empty list gives a
				// 4-slot array rather than an empty one.
				if (value < m_count) value = m_count;

				if (value != m_array.Length)
				{
					if (value > 0)
					{
						TitleObjectBase[] temp = new TitleObjectBase[value];
						System.Array.Copy(m_array, temp, m_count);
						m_array = temp;
					}
					else
					{
						m_array = new TitleObjectBase[ DEFAULT_CAPACITY];
					}
				}
			}
		}

		//
		// TitleObjectsCollection.AddRange: adds the elements of another TitleObjectsCollection to the current TitleObjectsCollection
		//
		public virtual int AddRange( TitleObjectsCollection x)
		{
			// Uses >= so the array grows even when the new items would fill it exactly.
			if ( m_count + x.Count >= m_array.Length)
				EnsureCapacity( m_count + x.Count);

			System.Array.Copy( x.m_array, 0, m_array, m_count, x.Count);
			m_count += x.Count;
			m_version++;
			return m_count;
		}

		//
		// TitleObjectsCollection.AddRange: adds the elements of a TitleObjectBase array to the current TitleObjectsCollection
		//
		public virtual int AddRange( TitleObjectBase[] x)
		{
			if ( m_count + x.Length >= m_array.Length)
				EnsureCapacity( m_count + x.Length);

			System.Array.Copy( x, 0, m_array, m_count, x.Length);
			m_count += x.Length;
			m_version++;
			return m_count;
		}

		//
		// TitleObjectsCollection.TrimToSize: trims the TitleObjectsCollection down to the number of elements it contains
		//
		public virtual void TrimToSize()
		{
			this.Capacity = m_count;
		}

		//
		// utility functions
		//
		private void ValidateIndex( int i)
		{
			ValidateIndex( i, false);
		}

		private void ValidateIndex( int i, bool allowEqualEnd)
		{
			// Reads and removals need 0..Count-1. Insert passes allowEqualEnd to permit Count
			// itself.
			int max = (allowEqualEnd) ? (m_count) : (m_count-1);
			if (i < 0 || i > max)
				throw new System.ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", i, "Specified argument was out of the range of valid values.");
		}

		private void EnsureCapacity( int min)
		{
			// Doubles the capacity, or takes min if that is larger. A full 4-slot list grows to 8,
			// and adding 20 items to it grows it to 24.
			int newCapacity = ((m_array.Length == 0) ? DEFAULT_CAPACITY : m_array.Length * 2);
			if (newCapacity < min)
				newCapacity = min;
			 this.Capacity = newCapacity;
		}

		//
		// explicit interface implementation for ICollection
		//
		void System.Collections.ICollection.CopyTo( System.Array array, int start)
		{
			// The untyped copy skips the length check done by the typed CopyTo, so errors come
			// from Array.Copy.
			System.Array.Copy( m_array, 0, array, start, m_count);
		}

		//
		// explicit interface implementation for IList
		//
		object System.Collections.IList.this[int i]
		{
			get { return this[i]; }
			set { this[i] = (TitleObjectBase)value; }
		}

		int System.Collections.IList.Add( Object x)
		{
			return this.Add( (TitleObjectBase)x);
		}

		bool System.Collections.IList.Contains( object x)
		{
			return this.Contains( (TitleObjectBase)x);
		}

		int System.Collections.IList.IndexOf( object x)
		{
			return this.IndexOf( (TitleObjectBase)x);
		}

		void System.Collections.IList.Insert( int pos, object x)
		{
			this.Insert(pos, (TitleObjectBase)x); 
		}

		void System.Collections.IList.Remove( object x)
		{
			Remove( (TitleObjectBase)x);
		}

		void System.Collections.IList.RemoveAt( int pos)
		{
			RemoveAt(pos);
		}

		#region SyncTitleObjectsCollection
		//
		// SyncTitleObjectsCollection
		//
		private class SyncTitleObjectsCollection: TitleObjectsCollection
		{
			private TitleObjectsCollection m_collection;
			private object m_root;

			
			internal SyncTitleObjectsCollection( TitleObjectsCollection list): base(Tag.Default)
			{
				// Locks on the wrapped list's SyncRoot, which is its backing array. A later Clear
				// or growth of that list swaps in a new array, so old and new lock holders stop
				// excluding each other.
				m_root = list.SyncRoot;
				m_collection = list;
			}

			public override void CopyTo(TitleObjectBase[] array)
			{			
				lock( m_root)
					m_collection.CopyTo( array);
			}

			public override void CopyTo(TitleObjectBase[] array, int start)
			{
				lock( m_root)
					m_collection.CopyTo( array, start);
			}

			//
			// count
			//
			public override int Count
			{
				get { lock( m_root) { return m_collection.Count; } }
			}

			public override bool IsSynchronized
			{
				get { return true; }
			}
			public override object SyncRoot
			{
				get { return m_root; }
			}
			//
			// overridden properties
			//
			public override TitleObjectBase this[int i]
			{
				get { lock( m_root) { return m_collection[i]; }	}
				set	{ lock( m_root) {  m_collection[i] = value; } }
			}

			//
			// overridden methods
			//
			public override int Add( TitleObjectBase x)
			{
				lock( m_root)
				{
					return m_collection.Add( x);
				}
			}

			public override void Clear()
			{
				lock( m_root)
				{
					m_collection.Clear();
				}
			}

			public override bool Contains( TitleObjectBase x)
			{
				lock( m_root)
				{
					return m_collection.Contains( x);
				}
			}

			public override int IndexOf( TitleObjectBase x)
			{
				lock( m_root)
				{
					return m_collection.IndexOf( x);
				}
			}

			public override void Insert( int pos, TitleObjectBase x)
			{
				lock( m_root)
				{
					m_collection.Insert( pos, x);
				}
			}

			public override void Remove( TitleObjectBase x)
			{
				lock( m_root)
				{
					m_collection.Remove( x);
				}
			}

			public override void RemoveAt( int pos)
			{
				lock( m_root)
				{
					m_collection.RemoveAt( pos);
				}
			}

			public override bool IsFixedSize
			{
				get { return m_collection.IsFixedSize; }
			}

			public override bool IsReadOnly
			{
				get { return m_collection.IsReadOnly; }
			}

			public override ITitleObjectsCollectionEnumerator GetEnumerator()
			{
				lock( m_root)
				{
					// The lock covers only creating the enumerator. Iterating afterwards runs
					// unlocked against the live list.
					return m_collection.GetEnumerator();
				}
			}

			public override int Capacity
			{
				get
				{
					lock( m_root)
					{
						return m_collection.Capacity;
					}
				}

				set
				{
					lock( m_root)
					{
						m_collection.Capacity = value;
					}
				}
			}

			public override int AddRange( TitleObjectsCollection x)
			{
				lock( m_root)
				{
					return m_collection.AddRange( x);
				}
			}

			public override int AddRange( TitleObjectBase[] x)
			{
				lock( m_root)
				{
					return m_collection.AddRange( x);
				}
			}
		}
		#endregion

		#region ReadOnlyTitleObjectsCollection
		//
		// ReadOnlyTitleObjectsCollection
		//
		private class ReadOnlyTitleObjectsCollection: TitleObjectsCollection
		{
			private TitleObjectsCollection m_collection;

			internal ReadOnlyTitleObjectsCollection( TitleObjectsCollection list): base(Tag.Default)
			{
				m_collection = list;
			}

			public override void CopyTo(TitleObjectBase[] array)
			{			
				m_collection.CopyTo( array);
			}

			public override void CopyTo(TitleObjectBase[] array, int start)
			{
				m_collection.CopyTo( array, start);
			}

			//
			// count
			//
			public override int Count
			{
				get { return m_collection.Count; }
			}

			public override bool IsSynchronized
			{
				get { return m_collection.IsSynchronized; }
			}

			public override object SyncRoot
			{
				get { return m_collection.SyncRoot; }
			}

			//
			// overridden properties
			//
			public override TitleObjectBase this[int i]
			{
				get { return m_collection[i]; }
				set	{ throw new System.NotSupportedException("This is a Read Only Collection and can not be modified"); }
			}

			//
			// overridden methods
			//
			public override int Add( TitleObjectBase x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified"); 
			}

			public override void Clear()
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}

			public override bool Contains( TitleObjectBase x)
			{
				return m_collection.Contains( x);
			}

			public override int IndexOf( TitleObjectBase x)
			{
				return m_collection.IndexOf( x);
			}

			public override void Insert( int pos, TitleObjectBase x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}

			public override void Remove( TitleObjectBase x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}

			public override void RemoveAt( int pos)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}

			public override bool IsFixedSize
			{
				// Reports a fixed size even though the wrapped list can still grow through its own
				// reference.
				get { return true; }
			}

			public override bool IsReadOnly
			{
				get { return true; }
			}

			public override ITitleObjectsCollectionEnumerator GetEnumerator()
			{
				// Enumerates the live wrapped list, so changes made through the original reference
				// show up here.
				return m_collection.GetEnumerator();
			}

			public override int Capacity
			{
				get
				{
					return m_collection.Capacity;
				}

				set
				{
					throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}

			public override int AddRange( TitleObjectsCollection x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}

			public override int AddRange( TitleObjectBase[] x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
		}
		#endregion

	}
}
