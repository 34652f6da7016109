/*
 * Hosts the editor's OpenGL view inside a WinForms control. Init creates a Renderer bound to the
 * control's handle and sets its viewport, Shutdown disposes it, and each resize matches the
 * viewport to the client area again. While a renderer exists, mouse and key-down input goes to
 * GlobalVars.NedMain and the wheel changes the renderer's zoom. Without a renderer, the control
 * paints a placeholder itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Valvilio.NED
{
    public class RenderControl : Control
    {
        public RenderControl()
        {
            InitializeComponent();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Taking focus on hover lets key events reach this control without a click.
            Focus();
        }

        public Renderer renderer = null;

        public void Init()
        {
            // Disposing any earlier renderer first means a second Init call does not leave two
            // renderers on the same window.
            Shutdown();
            renderer = new Renderer(this);
            // Viewport and fixed GL state are set once here: counterclockwise front faces, no face
            // culling and no alpha test.
            using (renderer.Context)
            {
                renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
                gl.FrontFace(gl.CCW);
                gl.Disable(gl.CULL_FACE);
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

            // Invalidate forces a repaint so OnPaint draws the placeholder once no renderer is
            // set.
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (renderer == null)
            {
                return;
            }

            // Mouse and key-down input is handled by the global editor object, and only while a
            // renderer exists.
            GlobalVars.NedMain.DoMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (renderer == null)
            {
                return;
            }

            GlobalVars.NedMain.DoMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (renderer == null)
            {
                return;
            }

            GlobalVars.NedMain.DoMouseUp(e);
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            if (renderer == null)
            {
                return;
            }

            GlobalVars.NedMain.DoPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (renderer == null)
            {
                return;
            }

            GlobalVars.NedMain.DoKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            GlobalVars.NedMain.DoKeyUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel delta becomes a zoom factor. A delta of +120 gives 120/180 ≈ 0.667, which
            // shrinks scale and zooms in. A delta of −120 gives −0.667, inverted to 1.5, so one
            // notch out undoes one notch in.
            double coef = e.Delta / 180.0;
            if (coef < 0)
            {
                coef = 1.0 / -coef;
            }

            // A zero delta would make coef 0 and collapse scale to zero, so it is skipped.
            if (coef != 0 && renderer != null)
            {
                renderer.scale *= coef;
            }

            base.OnMouseWheel(e);
        }

        protected override void OnResize(EventArgs e)
        {
            if (renderer != null)
            {
                renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With a live renderer the GL output owns the surface, so GDI painting is skipped.
            if (renderer != null)
            {
                return;
            }

            if (DesignMode)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.DarkBlue), ClientRectangle);
                e.Graphics.DrawString("designer mode", new Font("Verdana", 16), new SolidBrush(Color.White),
                    new Point(0, 0));
            }
            else
            {
                e.Graphics.FillRectangle(new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(30, 5, 0), Color.Black),
                    ClientRectangle);
            }
        }

        /// <summary>
        /// Left empty so no background fill is drawn before OnPaint or over the GL image.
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

        private IContainer components;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
