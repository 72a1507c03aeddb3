// Stand-in for the outside UI library's property bag (ExtendedInterface): a set of property
// specs whose values are read and written through the bag's OnGetValue and OnSetValue.
using System;
using System.Collections;
using System.ComponentModel;

namespace ExtendedInterface.Windows.Forms
{
	public class PropertySpec
	{
		string name;
		string displayName;
		Type type;
		string category;
		string description;
		object defaultValue;
		string editorTypeName;
		string converterTypeName;
		Attribute[] attributes;

		public PropertySpec(string name, string displayName, Type type, string category, string description,
			object defaultValue, string editorTypeName, string converterTypeName)
		{
			this.name = name;
			this.displayName = displayName;
			this.type = type;
			this.category = category;
			this.description = description;
			this.defaultValue = defaultValue;
			this.editorTypeName = editorTypeName;
			this.converterTypeName = converterTypeName;
		}

		public string Name { get { return name; } }
		public string DisplayName { get { return displayName; } }
		public Type Type { get { return type; } }
		public string Category { get { return category; } }
		public string Description { get { return description; } }

		public object DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		public Attribute[] Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public virtual bool IsReadOnly { get { return false; } }

		public virtual bool IsBrowsable { get { return true; } }

		/// <summary>
		/// The converter named in the constructor, or the type's own when none was named.
		/// </summary>
		public virtual TypeConverter Converter
		{
			get
			{
				if (converterTypeName == null)
					return TypeDescriptor.GetConverter(type);
				return (TypeConverter)Activator.CreateInstance(Type.GetType(converterTypeName, true));
			}
		}

		/// <summary>
		/// The editor named in the constructor, or the type's own when none was named.
		/// </summary>
		public virtual object GetEditor(Type editorBaseType)
		{
			if (editorTypeName == null)
				return TypeDescriptor.GetEditor(type, editorBaseType);
			Type editorType = Type.GetType(editorTypeName, true);
			return editorBaseType.IsAssignableFrom(editorType) ? Activator.CreateInstance(editorType) : null;
		}
	}

	public class PropertySpecCollection : IEnumerable
	{
		readonly ArrayList specs = new ArrayList();

		public int Count { get { return specs.Count; } }

		public PropertySpec this[int index] { get { return (PropertySpec)specs[index]; } }

		public int Add(PropertySpec spec)
		{
			return specs.Add(spec);
		}

		public void Clear()
		{
			specs.Clear();
		}

		/// <summary>
		/// The index of the spec with this name, or -1.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < specs.Count; i++)
				if (this[i].Name == name)
					return i;
			return -1;
		}

		public IEnumerator GetEnumerator()
		{
			return specs.GetEnumerator();
		}
	}

	public class PropertySpecEventArgs : EventArgs
	{
		readonly PropertySpec property;
		object val;

		public PropertySpecEventArgs(PropertySpec property, object val)
		{
			this.property = property;
			this.val = val;
		}

		public PropertySpec Property { get { return property; } }

		public object Value
		{
			get { return val; }
			set { val = value; }
		}
	}

	public class PropertyBag
	{
		readonly PropertySpecCollection properties = new PropertySpecCollection();

		public PropertySpecCollection Properties { get { return properties; } }

		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
		}
	}
}
