/*
 * Extends the property bag so that values of TitlePropertySpec entries are read from and written
 * to the spec itself, and each write asks the spec's region to redraw. Entries of any other spec
 * type pass to the base handling unchanged.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

using ExtendedInterface.Windows.Forms;
using LogotypeLib;


namespace PritaRo.TitleProperties
{
	// Summary:
	//     TitlePropertyBag
	public class TitlePropertyBag : PropertyBag
	{

		#region constructor
		public TitlePropertyBag() : base()
		{}
		
		#endregion

		#region overrides to protect setting/getting
		/// <summary>
		/// Carries one spec; its constructor is private, so only this class can create it.
		/// </summary>
		public class PropertySpecEditEventArgs 
		{
			PropertySpec _property;

			public PropertySpec Property
			{
				get { return _property; }
			}

			private PropertySpecEditEventArgs(PropertySpec property)
			{
				this._property = property;
			}
		}

		/// <summary>
		/// The spec's value is put into the event before the base call runs.
		/// </summary>
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			TitlePropertySpec ps = e.Property as TitlePropertySpec;
			if (ps != null) 
				e.Value = ps.Value;
			
			base.OnGetValue(e);
			
		}

		/// <summary>
		/// The value is stored first and the whole region invalidated, so the redraw shows the new
		/// value.
		/// </summary>
		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			TitlePropertySpec ps = e.Property as TitlePropertySpec;
			if (ps != null)
			{
				ps.Value = e.Value;
				ps.Region.InvalidateAll();
			}
			base.OnSetValue (e);
		}
		#endregion


	}
}
