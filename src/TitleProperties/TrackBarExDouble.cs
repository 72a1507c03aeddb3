/*
 * Edits a double through an integer track bar by scaling each value by ten to the power Precision,
 * showing the rounded value in a read-only text box beside it. Setting Minimum, Maximum or
 * Precision rebuilds the track range and re-clamps the value. Between BeginInit and EndInit range
 * checks and track updates are suspended, and EndInit applies everything at once. Dragging the
 * track writes the value back and raises Scroll.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PritaRo.TitleProperties
{
	public class TrackBarExDouble : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.TextBox valStrEdit;
		internal System.Windows.Forms.Button buttonOk;

		/// <summary>
		/// True between BeginInit and EndInit; while set, out-of-range values and reversed limits
		/// are accepted.
		/// </summary>
		private bool _initState = false;

		private double _value = 0;
		private double _minimum = 0;
		private double _maximum = 10;
		/// <summary>
		/// Number of decimals kept; also sets the track scale through FractionalPart.
		/// </summary>
		private uint   _precision = 1;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// RefreshRange fits the track to the default 0 to 10 range: precision 1 gives track
		/// positions 0 to 100 and value 0.
		/// </summary>
		public TrackBarExDouble()
		{
			InitializeComponent();
			RefreshRange();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.valStrEdit = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBar1
			// 
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar1.AutoSize = false;
			this.trackBar1.Location = new System.Drawing.Point(0, 0);
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Size = new System.Drawing.Size(150, 20);
			this.trackBar1.TabIndex = 0;
			this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
			// 
			// valStrEdit
			// 
			this.valStrEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.valStrEdit.AutoSize = false;
			this.valStrEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.valStrEdit.HideSelection = false;
			this.valStrEdit.Location = new System.Drawing.Point(152, 4);
			this.valStrEdit.Name = "valStrEdit";
			this.valStrEdit.ReadOnly = true;
			this.valStrEdit.Size = new System.Drawing.Size(32, 16);
			this.valStrEdit.TabIndex = 1;
			this.valStrEdit.Text = "5.0";
			this.valStrEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOk.Location = new System.Drawing.Point(186, 2);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(27, 18);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "ok";
			// 
			// TrackBarExDouble
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.valStrEdit);
			this.Controls.Add(this.trackBar1);
			this.Name = "TrackBarExDouble";
			this.Size = new System.Drawing.Size(216, 21);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);

		}

		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Outside init, a value beyond the limits throws and nothing changes.
				if (value < this.Minimum || value > this.Maximum)
				{
					if (!_initState)
						throw new ArgumentOutOfRangeException();
				}
				// Rounds to Precision decimals, then scales to the integer track position by
				// FractionalPart; during BeginInit/EndInit the track waits for EndInit.
				_value = Math.Round(value, (int)this.Precision);
				if (!_initState)
					this.trackBar1.Value = (int)(_value*FractionalPart);
				// Text shows the rounded value in the current culture, for example 3.14 with
				// precision 1 shows 3.1 and moves the track to 31.
				valStrEdit.Text = _value.ToString();
				Refresh();
			}

		}

		public double Minimum
		{
			get
			{
				return this._minimum;
			}
			set
			{
				// Checked against the current Maximum, so when raising both limits set Maximum
				// first, or wrap the changes in BeginInit/EndInit.
				if (value > this.Maximum && !_initState)
					throw new ArgumentException ("Internal error: MinMaxProblem in TrackBarExDouble");
				this._minimum = value;
				RefreshRange();
			}
		}

		public double Maximum
		{
			get
			{
				return this._maximum;
			}
			set
			{
				// Checked against the current Minimum, so when lowering both limits set Minimum
				// first.
				if (value < this.Minimum && !_initState)
					throw new ArgumentException ("Internal error: MinMaxProblem in TrackBarExDouble");
				this._maximum = value;

				RefreshRange();
			}
		}

		public uint Precision
		{
			get
			{
				return this._precision;
			}
			set
			{
				this._precision = value;
				// Changing the precision rescales every track position, so the range is rebuilt.
				RefreshRange();
			}
		}

		public double FractionalPart
		{
			get
			{
				// 10 to the power Precision: precision 0, 1 and 2 give 1, 10 and 100, one track
				// step for each last shown decimal.
				return Math.Pow(10, Precision);
			}
		}

		public void BeginInit()
		{
			this._initState = true;
		}

		/// <summary>
		/// Clearing the flag before RefreshRange makes it validate the limits and apply the stored
		/// value to the track.
		/// </summary>
		public void EndInit()
		{
			this._initState = false;
			RefreshRange();
		}
		#region utility members
		protected void ValidateRange()
		{
			if (this.Minimum > this.Maximum)
			{
				throw new ArgumentException ("Internal error: MinMaxProblem in TrackBarExDouble");
			}
		}

		/// <summary>
		/// Does nothing during init; otherwise validates the limits, scales them to track
		/// positions, sets step sizes, and finally reassigns Value clamped into the limits, which
		/// also moves the track and the text.
		/// </summary>
		protected void RefreshRange()
		{
			if (_initState)
				return;

			ValidateRange();
			// Clamping before the cast keeps very large scaled limits inside the int range.
			this.trackBar1.Minimum = (int)Math.Max(Int32.MinValue, this.Minimum*FractionalPart);
			this.trackBar1.Maximum = (int)Math.Min(Int32.MaxValue, this.Maximum*FractionalPart);
			// Large step is a tenth of the track span but at least one whole unit: 0 to 10 at
			// precision 1 gives max(10, 100/10) = 10.
			this.trackBar1.LargeChange = Math.Max((int)FractionalPart,(trackBar1.Maximum-trackBar1.Minimum)/10);
			this.trackBar1.SmallChange = 1;
			this.trackBar1.TickFrequency = (int)FractionalPart;
			//
			Value = Math.Min(Math.Max(_value, this.Minimum), this.Maximum);
		}
		#endregion
		#region event sink
		EventHandler ScrollEvent;

		/// <summary>
		/// Position 31 at precision 1 gives 3.1; the setter is bypassed, so no range check or
		/// rounding runs here.
		/// </summary>
		private void trackBar1_Scroll(object sender, System.EventArgs e)
		{
			_value = this.trackBar1.Value/FractionalPart;
			valStrEdit.Text = _value.ToString();
			if (ScrollEvent != null) ScrollEvent(this, e);

		}

		/// <summary>
		/// Forwards handlers to the private delegate raised after each drag.
		/// </summary>
		public event EventHandler Scroll
		{
			add
			{
				ScrollEvent += value;
			}
			remove
			{
				ScrollEvent -= value;
			}
		}
		#endregion
		
	}
}
