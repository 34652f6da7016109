using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio
{
	/// <summary>
	/// A NumericUpDown whose value can also be changed by holding the left mouse button on it
	/// and dragging up or down: each pixel moved is one Increment (a tenth of it with Shift, ten
	/// with Control). MouseHovering tells whether the pointer is over the control.
	/// </summary>
	public class DraggableNumericUpDown : NumericUpDown
	{
		private bool hovering;
		private bool dragging;
		private int dragStartY;
		private decimal dragStartValue;

		/// <summary>
		/// True while the mouse pointer is over the control or any of its parts.
		/// </summary>
		public bool MouseHovering
		{
			get { return this.hovering; }
		}

		public DraggableNumericUpDown()
		{
			// The text box and the spin buttons are child controls: the pointer entering those
			// leaves the control itself, so their events are watched as well.
			foreach (Control child in this.Controls)
			{
				child.MouseEnter += this.PartMouseEnter;
				child.MouseLeave += this.PartMouseLeave;
				child.MouseDown += this.PartMouseDown;
				child.MouseMove += this.PartMouseMove;
				child.MouseUp += this.PartMouseUp;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			this.hovering = true;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.UpdateHovering();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.BeginDrag(e);
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.hovering = true;
			this.Drag();
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.dragging = false;
			base.OnMouseUp(e);
		}

		private void PartMouseEnter(object sender, EventArgs e)
		{
			this.hovering = true;
		}

		private void PartMouseLeave(object sender, EventArgs e)
		{
			this.UpdateHovering();
		}

		private void PartMouseDown(object sender, MouseEventArgs e)
		{
			this.BeginDrag(e);
		}

		private void PartMouseMove(object sender, MouseEventArgs e)
		{
			this.hovering = true;
			this.Drag();
		}

		private void PartMouseUp(object sender, MouseEventArgs e)
		{
			this.dragging = false;
		}

		/// <summary>
		/// Leaving one part may mean entering another, so the pointer position decides.
		/// </summary>
		private void UpdateHovering()
		{
			if (this.IsDisposed) { this.hovering = false; return; }
			this.hovering = this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition));
		}

		private void BeginDrag(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			this.dragging = true;
			this.dragStartY = Control.MousePosition.Y;
			this.dragStartValue = this.Value;
		}

		private void Drag()
		{
			if (!this.dragging) return;
			if ((Control.MouseButtons & MouseButtons.Left) == 0)
			{
				this.dragging = false;
				return;
			}
			int delta = this.dragStartY - Control.MousePosition.Y;
			if (delta == 0) return;
			decimal step = this.Increment;
			if ((Control.ModifierKeys & Keys.Shift) != 0) step /= 10;
			if ((Control.ModifierKeys & Keys.Control) != 0) step *= 10;
			decimal value = this.dragStartValue + delta * step;
			if (value < this.Minimum) value = this.Minimum;
			if (value > this.Maximum) value = this.Maximum;
			if (value != this.Value) this.Value = value;
		}
	}
}
