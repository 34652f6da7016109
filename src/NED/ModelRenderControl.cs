/*
 * Hosts a PreviewRenderer inside a WinForms control and keeps its viewport matched to the
 * control's size. Init must run before any 3D drawing: it releases any earlier renderer, creates a
 * new one and sets culling state under its context, while Shutdown releases it again. While a
 * renderer exists, painting is handed to the parent ResPicker's Redraw; without one, the control
 * paints a flat placeholder itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Valvilio.NED
{
    public class ModelRenderControl : Control
    {
        public PreviewRenderer renderer;

        private IContainer components;

        public ModelRenderControl()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Releasing first lets Init be called repeatedly without leaving the previous renderer
            // undisposed.
            Shutdown();

            renderer = new PreviewRenderer(this)
                {
                    SkipViewFrustumTest = true,
                };

            // The GL state calls below act on the renderer's context, which is held only for the
            // span of this using block.
            using (var _ = renderer.Context)
            {
                renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
                gl.CullFace(gl.BACK);
                gl.FrontFace(gl.CCW);
                gl.Enable(gl.CULL_FACE);
                gl.Disable(gl.ALPHA_TEST);
            }
        }

        public void Shutdown()
        {
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }

            // Forces a repaint so the placeholder replaces the last rendered frame once the
            // renderer is gone.
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            // Before Init or after Shutdown there is no viewport to update, and Init sets the
            // initial one itself.
            if (renderer != null)
            {
                renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (renderer != null)
            {
                // Drawing is delegated to the parent, so if the parent is not a ResPicker, nothing
                // is painted while a renderer exists.
                var p = Parent as ResPicker;
                if (p != null)
                    p.Redraw();
            }
            else
            {
                if (DesignMode)
                {
                    e.Graphics.FillRectangle(new SolidBrush(Color.DarkBlue), ClientRectangle);
                    e.Graphics.DrawString("designer mode", new Font("Verdana", 16), new SolidBrush(Color.White), new Point(0, 0));
                }
                else
                {
                    e.Graphics.FillRectangle(new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(30+0*5,5+0*5,0), Color.Black), ClientRectangle);
                }
            }
        }

        /// <summary>
        /// Left empty so the background is not cleared before OnPaint, and the rendered frame or
        /// placeholder alone covers the client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
