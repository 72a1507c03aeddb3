// Stand-in for the outside UI library's property bag (ExtendedInterface): a set of property
// specs that a PropertyGrid shows through ICustomTypeDescriptor, whose values are read and
// written through the bag's OnGetValue and OnSetValue.
using System;
using System.Collections;
using System.ComponentModel;

namespace ExtendedInterface.Windows.Forms
{
	/// <summary>
	/// Turns a list of PropertySpec entries into property descriptors. GetProperties skips specs
	/// whose IsBrowsable is false. Each remaining spec gets a CategoryAttribute and a
	/// DescriptionAttribute, then any Attributes set on the spec, and is wrapped in a
	/// PropertySpecDescriptor. Reading or writing a descriptor builds a PropertySpecEventArgs and
	/// passes it to the bag's OnGetValue or OnSetValue. Both are empty here, so unless a subclass
	/// overrides them, every read gives null and every write is dropped. Converters and editors
	/// come from the type named in the constructor when one was given, else from TypeDescriptor for
	/// the spec's type.
	/// </summary>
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

	/// <summary>
	/// Shows one property for each browsable spec to a PropertyGrid or to TypeDescriptor.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		readonly PropertySpecCollection properties = new PropertySpecCollection();

		public PropertySpecCollection Properties { get { return properties; } }

		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
		}

		class PropertySpecDescriptor : PropertyDescriptor
		{
			readonly PropertyBag bag;
			readonly PropertySpec spec;

			public PropertySpecDescriptor(PropertyBag bag, PropertySpec spec, Attribute[] attributes)
				: base(spec.Name, attributes)
			{
				this.bag = bag;
				this.spec = spec;
			}

			public override string DisplayName { get { return spec.DisplayName; } }
			public override Type ComponentType { get { return bag.GetType(); } }
			public override bool IsReadOnly { get { return spec.IsReadOnly; } }
			public override Type PropertyType { get { return spec.Type; } }
			public override TypeConverter Converter { get { return spec.Converter; } }

			public override object GetEditor(Type editorBaseType)
			{
				return spec.GetEditor(editorBaseType);
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override void ResetValue(object component)
			{
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}

			public override object GetValue(object component)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
				bag.OnGetValue(e);
				return e.Value;
			}

			public override void SetValue(object component, object value)
			{
				bag.OnSetValue(new PropertySpecEventArgs(spec, value));
			}
		}

		#region ICustomTypeDescriptor

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			ArrayList descriptors = new ArrayList();
			foreach (PropertySpec spec in properties)
			{
				if (!spec.IsBrowsable)
					continue;
				ArrayList attrs = new ArrayList();
				attrs.Add(new CategoryAttribute(spec.Category));
				attrs.Add(new DescriptionAttribute(spec.Description));
				if (spec.Attributes != null)
					attrs.AddRange(spec.Attributes);
				descriptors.Add(new PropertySpecDescriptor(this, spec, (Attribute[])attrs.ToArray(typeof(Attribute))));
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[])descriptors.ToArray(typeof(PropertyDescriptor)));
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(new Attribute[0]);
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return null;
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		#endregion
	}
}
