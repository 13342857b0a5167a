/*
 * A disk-space gauge built from three stacked panels. The top bar is filled in two segments: first
 * the used share in one colour, then a pending Value after it in a second colour, which switches
 * to an error colour when used plus value exceeds the maximum. The middle panel draws nine evenly
 * spaced tick marks. The bottom panel labels the minimum, half the maximum and the maximum in byte
 * units. Property setters clamp their input and invalidate only the panels whose drawing depends
 * on them, and a resize repaints all three at the new width.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
	[System.CLSCompliant(false)]
	public class AvailableSpaceProgressBar : System.Windows.Forms.UserControl
	{
		#region members and auto created code
		private System.Windows.Forms.Panel PanelBar;
		private System.Windows.Forms.Panel PanelHash;
		private System.Windows.Forms.Panel PanelText;
		/// <summary>
		/// Fill for the used segment, drawn from the left edge of the bar.
		/// </summary>
		private System.Drawing.Color clrBarColorUsed = Color.Blue;
        /// <summary>
        /// Fill for the Value segment while used plus value still fits within the maximum.
        /// </summary>
        private System.Drawing.Color clrBarColorValue = Color.LightBlue;
        private System.Drawing.Color clrBarColorValueError = Color.Red;
        /// <summary>
        /// The four byte counts that every paint handler reads; the Minimum and Maximum setters
        /// keep iMinimum &lt;= iMaximum.
        /// </summary>
        private ulong iMinimum = 0;
		private ulong iMaximum = 0;
		private ulong iUsed = 0;
		private ulong iValue = 0;
		private bool bDrawBorders = true;
		

		private System.ComponentModel.Container components = null;
		#endregion

		#region constructor and destructor
		public AvailableSpaceProgressBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// this is so we don't get flicker when we repaint the panels
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint
				| System.Windows.Forms.ControlStyles.AllPaintingInWmPaint
				| System.Windows.Forms.ControlStyles.DoubleBuffer,
				true); 
			// Applies the user-paint and double-buffer styles set just above so they take effect
			// at once.
			this.UpdateStyles(); 
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			// Exceptions from the base dispose are passed to DBG.ERROR rather than propagated.
			try
			{
				base.Dispose( disposing );
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
		}

		#endregion

		#region public properties
		[Browsable(false)]
		public ulong Minimum
		{
			set
			{
				// Raising the minimum above the maximum drags the maximum up with it, so the range
				// never inverts.
				if (value > iMaximum) 
				{
					iMaximum = value;
				}

				iMinimum = value;
				PanelBar.Invalidate();
				PanelHash.Invalidate();
				PanelText.Invalidate();
			}
			get
			{
				return iMinimum;
			}
		}
		public ulong Maximum
		{
			set
			{
				// The mirror rule: lowering the maximum below the minimum drags the minimum down.
				if (value < iMinimum)
				{
					iMinimum = value;
				}
				iMaximum = value;
				PanelBar.Invalidate();
				PanelHash.Invalidate();
				PanelText.Invalidate();
			}
			get
			{
				return iMaximum;
			}
		}
		public ulong Used
		{
			set
			{
				// Clamped into the range, e.g. with min 0 and max 100, setting 150 stores 100;
				// only the bar depends on Used, so only it repaints.
				if (value < iMinimum)
				{
					iUsed = iMinimum;
				}
				else if (value > iMaximum)
				{
					iUsed = iMaximum;
				}
				else
				{
					iUsed = value;
				}
				PanelBar.Invalidate();
			}
			get
			{
				return iUsed;
			}
		}
		public ulong Value
		{
			set
			{
				if (value < 0)
				{
					iValue = 0;
				}
				else
				{
					iValue = value;
				}
				PanelBar.Invalidate();
			}
			get
			{
				return iValue;
			}
		}
		public Color ProgressBarColorUsed
		{
			set
			{
				clrBarColorUsed = value;
				PanelBar.Invalidate();
			}
			get
			{
				return clrBarColorUsed;
			}
		}
		public Color ProgressBarColorValue
		{
			set
			{
				clrBarColorValue = value; 
				PanelBar.Invalidate();
			}
			get
			{
				return clrBarColorValue;
			}
		}
		public Color ProgressBarColorValueError
		{
			set
			{
                clrBarColorValueError = value;
				PanelBar.Invalidate();
			}
            get
            {
                return clrBarColorValueError;
            }
        }
        private Color CurColor
        {
            get
            {
                // Sum of the two segments against the maximum, e.g. max 100, used 70, value 40
                // gives 110 > 100, so the error colour is used.
                Color ret = (iValue + iUsed) > iMaximum ? clrBarColorValueError : clrBarColorValue;
                return ret;
            }
		}
		public bool DrawBorders
		{
			set
			{
				bDrawBorders = value;
				PanelBar.Invalidate();
				PanelHash.Invalidate();
				PanelText.Invalidate();
			}
			get
			{
				return bDrawBorders;
			}
		}
		#endregion

        #region private methods
        private void DrawBorder(Graphics grfx, Control control)
		{
			if (!bDrawBorders) { return; }

			// Stock pens are one pixel wide, so the right and bottom lines land on the last pixel
			// inside the client area; dark top-left and white bottom-right give a sunken edge.
			int penWidth = (int) Pens.White.Width;

			grfx.DrawLine(	Pens.DarkGray, 
							new Point(control.ClientRectangle.Left, control.ClientRectangle.Top), 
							new Point(control.ClientRectangle.Width-penWidth, control.ClientRectangle.Top));
			grfx.DrawLine(	Pens.DarkGray, 
				new Point(control.ClientRectangle.Left, control.ClientRectangle.Top), 
				new Point(control.ClientRectangle.Left, control.ClientRectangle.Height-penWidth));
			grfx.DrawLine(	Pens.White, 
				new Point(control.ClientRectangle.Left, control.ClientRectangle.Height-penWidth), 
				new Point(control.ClientRectangle.Width-penWidth, control.ClientRectangle.Height-penWidth));
			grfx.DrawLine(	Pens.White, 
				new Point(control.ClientRectangle.Width-penWidth, control.ClientRectangle.Top), 
				new Point(control.ClientRectangle.Width-penWidth, control.ClientRectangle.Height-penWidth));
		}
		#endregion

		#region Paint code
		private void PanelBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			SolidBrush sb = new SolidBrush(clrBarColorUsed);

			// Calculate the % used of the 
			float progressPercentage = ((iMaximum - iMinimum) == 0) ? 0 : (float) (iUsed - iMinimum) / (float) (iMaximum - iMinimum);
			Rectangle r = PanelBar.ClientRectangle;
			// With width 368, min 0, max 100 and used 25: 25/100 = 0.25, so 92 px are filled. An
			// empty range (max == min) gives 0 and draws nothing.
			r.Width = (Int32) (r.Width*progressPercentage);
			g.FillRectangle(sb, r);

			// Caculate the % of the remaining space which will be added
			int iOffset = r.Width;
			sb = new SolidBrush(CurColor);
			// The second fraction covers used plus value, e.g. (25+25)/100 = 0.5, or 184 px.
			// Shifting X by the first width and subtracting it leaves a 92 px segment starting at
			// 92. A sum past the maximum yields a fraction above 1, and the overhang is clipped by
			// the panel.
			progressPercentage = ((iMaximum - iMinimum) == 0) ? 0 : (float) (iUsed + iValue - iMinimum) / (float) (iMaximum - iMinimum);
			r = PanelBar.ClientRectangle;
			r.Width = (int) (r.Width*progressPercentage);
			r.X += iOffset;
			r.Width -= iOffset;
			g.FillRectangle(sb, r);

			// Draw the border
			DrawBorder(g, PanelBar);
		}

		private void PanelHash_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int w,h,x, lineXLoc;
			
			// Determine the width of the panel to draw lines on
			Rectangle rect = PanelHash.ClientRectangle;
			// Four pixels are kept back so the last tick sits inside the border. With width 368, w
			// is 364 and the spacing is 45.5.
			w = rect.Width - 4;
			h = PanelHash.ClientRectangle.Height;

			// Draw the hash marks
			for (x = 0; x < 9; x++)
			{
				// For x = 0..8 this gives ticks at 1, 46, 92, 137, 183, 228, 274, 319 and 365.
				// They start at y = 2 to leave the top edge clear.
				lineXLoc =  (int) (x * (w / 8f));
				g.DrawLine(Pens.Black, new Point(lineXLoc+1, 2), new Point (lineXLoc+1, h));
			}

			// Draw the border
			DrawBorder(g, PanelHash);
		}

		private void PanelText_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			SolidBrush sb = new SolidBrush(Color.Black);
			Rectangle rect = PanelText.ClientRectangle;
			Font f = new Font("Tahoma", 8);
			StringFormat format = new StringFormat();

			format.Alignment = StringAlignment.Near;
			// All three labels share one rectangle; only the alignment changes between Near
			// (left), Far (right) and Center.
			g.DrawString(Formatter.Instance.BytesToKBMBGB(Minimum), f, sb, rect, format);
			format.Alignment = StringAlignment.Far;
			g.DrawString(Formatter.Instance.BytesToKBMBGB(Maximum), f, sb, rect, format);
			format.Alignment = StringAlignment.Center;
			// The middle label is half the maximum, not the midpoint of minimum and maximum, e.g.
			// min 200 and max 1000 still label 500.
			g.DrawString(Formatter.Instance.BytesToKBMBGB(Maximum/2), f, sb, rect, format);

			DrawBorder(g, PanelText);

		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			PanelBar = new System.Windows.Forms.Panel();
			PanelHash = new System.Windows.Forms.Panel();
			PanelText = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// PanelBar
			// 
			this.PanelBar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PanelBar.Location = new System.Drawing.Point(0, 0);
			this.PanelBar.Name = "PanelBar";
			this.PanelBar.Size = new System.Drawing.Size(368, 16);
			this.PanelBar.TabIndex = 0;
			this.PanelBar.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelBar_Paint);
			// 
			// PanelHash
			// 
			this.PanelHash.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PanelHash.Location = new System.Drawing.Point(0, 16);
			this.PanelHash.Name = "PanelHash";
			this.PanelHash.Size = new System.Drawing.Size(368, 8);
			this.PanelHash.TabIndex = 1;
			this.PanelHash.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelHash_Paint);
			// 
			// PanelText
			// 
			this.PanelText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PanelText.Location = new System.Drawing.Point(0, 24);
			this.PanelText.Name = "PanelText";
			this.PanelText.Size = new System.Drawing.Size(368, 16);
			this.PanelText.TabIndex = 2;
			this.PanelText.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelText_Paint);
			// 
			// AvailableSpaceProgressBar
			// 
			this.Controls.Add(this.PanelText);
			this.Controls.Add(this.PanelHash);
			this.Controls.Add(this.PanelBar);
			this.Name = "AvailableSpaceProgressBar";
			this.Size = new System.Drawing.Size(368, 40);
			this.Resize += new System.EventHandler(this.AvailableSpaceProgressBar_Resize);
			this.SizeChanged += new System.EventHandler(this.AvailableSpaceProgressBar_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handling Code
		/// <summary>
		/// The panels are anchored to the control's sides, so their widths follow it; invalidating
		/// makes the bar fraction and tick spacing recompute.
		/// </summary>
		private void AvailableSpaceProgressBar_Resize(object sender, System.EventArgs e)
		{
			PanelBar.Invalidate();
			PanelHash.Invalidate();
			PanelText.Invalidate();
		}

		private void AvailableSpaceProgressBar_SizeChanged(object sender, System.EventArgs e)
		{
			PanelBar.Invalidate();
			PanelHash.Invalidate();
			PanelText.Invalidate();
		}
		#endregion	
	}
}
