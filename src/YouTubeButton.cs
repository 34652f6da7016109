/*
 * A button that draws an image instead of a caption and, when clicked, hands its URL string to
 * Process.Start.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using System.ComponentModel;

namespace Valvilio
{
  public class YouTubeButton : Button
  {
    private IContainer components;

    /// <summary>
    /// Always reads as empty and discards assignments, so no caption is drawn over the image.
    /// </summary>
    public override String Text {
      get { return String.Empty; }
      set { }
    }

    protected override Size DefaultSize {
      get { return new Size(42, 30); }
    }
    
    String _URL = String.Empty;

    [Category("Behavior"), Browsable(true)]
    public String URL {
      get { return _URL; }
      set { _URL = value; }
      }

    public YouTubeButton()
    {
      InitializeComponent();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Paint
      var rC = new Box2(ClientRectangle);
      // The image is fetched again on every paint.
      var bmp = Program.LoadAssetImage("youtube.png");
      e.Graphics.DrawImage(bmp,
                           Box2.Around(rC.Center, rC.Size * 0.5), Box2.At(Vec2.Zero, new Vec2(bmp.Size)),
                           GraphicsUnit.Pixel);
      }      

    protected override void OnClick(EventArgs e)
    {
      // base.OnClick is not called, so handlers attached to the Click event are not raised.
      System.Diagnostics.Process.Start(URL);
    }

    protected override void Dispose(bool disposing)
    {
      // The container is disposed only on explicit disposal, never from a finalizer.
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }
    
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }
  }
}
