/*
 * Shows a small, always-on-top, centred tool window with a bold caption, a message and one button
 * that closes it, all over a panel painted with a linear colour gradient. Callers set the caption,
 * text and gradient colours through the form's properties, which forward to the labels and the
 * nested GradientPanel. Every panel setter invalidates the panel, so the next paint uses the new
 * value. Control names and initial texts are looked up by numeric id.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MessageBoxDialog
{
	internal class MessageBoxForm : Form
	{
		private Container components;
		private MessageBoxForm.GradientPanel panel1;
		private Button button1;
		private Label label1;
		private Label label2;

		public string MessageBoxCaption
		{
			get
			{
				return this.label1.Text;
			}
			set
			{
				this.label1.Text = value;
			}
		}

		public string MessageBoxText
		{
			get
			{
				return this.label2.Text;
			}
			set
			{
				this.label2.Text = value;
			}
		}

		/// <summary>
		/// Forwards to the panel, whose setter invalidates it, so a new colour shows without an
		/// explicit refresh.
		/// </summary>
		public Color MessageBoxGradientBegin
		{
			get
			{
				return this.panel1.GetGradientBegin();
			}
			set
			{
				this.panel1.SetGradientBegin(value);
			}
		}

		public Color MessageBoxGradientEnd
		{
			get
			{
				return this.panel1.GetGradientEnd();
			}
			set
			{
				this.panel1.SetGradientEnd(value);
			}
		}

		public MessageBoxForm()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The panel is flat=false, so OnPaint ignores the diagonal flag. With horizontal=true it
		/// paints a left-to-right gradient from white to light blue. The labels are transparent so
		/// the gradient shows through them.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new MessageBoxForm.GradientPanel();
			this.label2 = new Label();
			this.label1 = new Label();
			this.button1 = new Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.panel1.SetGradientBegin(Color.White);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.button1);
			this.panel1.SetFlat(false);
			this.panel1.SetDiagonal(true);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.SetGradientEnd(Color.FromArgb(157, 211, 252));
			this.panel1.SetHorizontal(true);
			this.panel1.SetGradient(true);
			this.panel1.Location = new Point(0, 0);
			this.panel1.Name = LookupString(14042);
			this.panel1.SetBellShaped(false);
			this.panel1.Size = new Size(282, 154);
			this.panel1.TabIndex = 0;
			this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.label2.BackColor = Color.Transparent;
			this.label2.Location = new Point(8, 32);
			this.label2.Name = LookupString(14058);
			this.label2.Size = new Size(268, 88);
			this.label2.TabIndex = 2;
			this.label2.Text = LookupString(14074);
			this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label1.BackColor = Color.Transparent;
			this.label1.Font = new Font(LookupString(14240), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.label1.Location = new Point(0, 8);
			this.label1.Name = LookupString(14284);
			this.label1.Size = new Size(280, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = LookupString(14300);
			this.label1.TextAlign = ContentAlignment.TopCenter;
			this.button1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			this.button1.BackColor = SystemColors.Control;
			this.button1.Location = new Point(200, 127);
			this.button1.Name = LookupString(14346);
			this.button1.Size = new Size(75, 20);
			this.button1.TabIndex = 0;
			this.button1.Text = LookupString(14364);
			this.button1.UseVisualStyleBackColor = false;
			this.button1.Click += new EventHandler(this.button1_Click);
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(282, 154);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = LookupString(14372);
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void button1_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Resolves display and control-name strings from the shared string table by id.
		/// </summary>
		private static string LookupString(int id)
		{
			return StringTable.StringLookup.GetString(id);
		}

		/// <summary>
		/// Summary description for GradientPanel.
		/// </summary>
		internal class GradientPanel : Panel
		{
			private Color gradientBegin;
			private Color gradientEnd;
			private bool horizontal;
			private bool gradient;
			private bool flat;
			private bool diagonal;
			private bool bellShaped;

			public Color GetGradientBegin()
			{
				return this.gradientBegin;
			}

			public void SetGradientBegin(Color value)
			{
				this.gradientBegin = value;
				base.Invalidate();
			}

			public bool GetBellShaped()
			{
				return this.bellShaped;
			}

			public void SetBellShaped(bool value)
			{
				this.bellShaped = value;
				base.Invalidate();
			}

			public bool GetHorizontal()
			{
				return this.horizontal;
			}

			public void SetHorizontal(bool value)
			{
				this.horizontal = value;
				base.Invalidate();
			}

			public bool GetFlat()
			{
				return this.flat;
			}

			public void SetFlat(bool value)
			{
				this.flat = value;
				base.Invalidate();
			}

			public bool GetDiagonal()
			{
				return this.diagonal;
			}

			public void SetDiagonal(bool value)
			{
				this.diagonal = value;
				base.Invalidate();
			}

			public bool GetGradient()
			{
				return this.gradient;
			}

			public void SetGradient(bool value)
			{
				this.gradient = value;
				base.Invalidate();
			}

			public Color GetGradientEnd()
			{
				return this.gradientEnd;
			}

			public void SetGradientEnd(Color value)
			{
				this.gradientEnd = value;
				base.Invalidate();
			}

			/// <summary>
			/// ResizeRedraw makes the gradient repaint stretched to the new size on resize.
			/// DoubleBuffer with AllPaintingInWmPaint and UserPaint gives flicker-free, fully
			/// custom painting.
			/// </summary>
			public GradientPanel()
			{
				this.SetStyle(ControlStyles.ResizeRedraw, true);
				this.SetStyle(ControlStyles.DoubleBuffer, true);
				this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				this.SetStyle(ControlStyles.UserPaint, true);
				this.SetStyle(ControlStyles.ContainerControl, true);
				this.gradientBegin = SystemColors.ActiveCaption;
				this.gradientEnd = SystemColors.Control;
				this.horizontal = true;
				this.gradient = true;
				this.flat = false;
				this.bellShaped = false;
				this.diagonal = true;
			}

			/// <summary>
			/// Derives the brush mode and colours in order. horizontal picks Horizontal or
			/// Vertical, and gradient=false swaps begin and end. flat then overrides the mode with
			/// ForwardDiagonal if diagonal is set, else BackwardDiagonal.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				Color beginColor = this.gradientBegin;
				Color endColor = this.gradientEnd;
				LinearGradientMode linearGradientMode;
				if (this.horizontal)
				{
					linearGradientMode = LinearGradientMode.Horizontal;
				}
				else
				{
					linearGradientMode = LinearGradientMode.Vertical;
				}
				if (!this.gradient)
				{
					beginColor = this.gradientEnd;
					endColor = this.gradientBegin;
				}
				if (this.flat)
				{
					if (this.diagonal)
					{
						linearGradientMode = LinearGradientMode.ForwardDiagonal;
					}
					else
					{
						linearGradientMode = LinearGradientMode.BackwardDiagonal;
					}
				}
				// Skips painting while the panel has no area, so no brush is built from an empty
				// rectangle.
				if (base.Width <= 0 || base.Height <= 0)
				{
					return;
				}
				Rectangle rectangle = new Rectangle(0, 0, base.Width, base.Height);
				LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, beginColor, endColor, linearGradientMode);
				if (this.bellShaped)
				{
					// Makes the blend peak at 70% of the way across and fall off toward both
					// edges, instead of a straight ramp.
					linearGradientBrush.SetSigmaBellShape(0.7f);
				}
				e.Graphics.FillRectangle(linearGradientBrush, rectangle);
				linearGradientBrush.Dispose();
			}
		}
	}
}
