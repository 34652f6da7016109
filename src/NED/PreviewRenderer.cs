using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Renderer of the textured, lit 3D preview (Preview3D) and of the model preview in ResPicker
	/// (ModelRenderControl).
	/// </summary>
	public class PreviewRenderer : RendererBase
	{
		/// <summary>When set, every sector and thing is drawn without the view frustum test.</summary>
		public bool SkipViewFrustumTest;

		public Vec3 CamPos = Vec3.Zero;
		public Orient CamOrient = Orient.Zero;

		/// <summary>Colormap used to light the things added with AddThing.</summary>
		public string thing_cmp = string.Empty;

		public PreviewRenderer(Control ctrl) : base(ctrl.Handle, 32, 16, 8, 0, true)
		{
		}

		public void SetGamma(double gamma)
		{
			throw new NotImplementedException();
		}

		public void ClearThings()
		{
			throw new NotImplementedException();
		}

		public void AddThing(JKThing thing)
		{
			throw new NotImplementedException();
		}

		public void SetViewToThing(JKThing thing)
		{
			throw new NotImplementedException();
		}

		public void SetPCHYAW(double pch, double yaw)
		{
			throw new NotImplementedException();
		}

		public void Redraw()
		{
			throw new NotImplementedException();
		}

		public static Colormap LoadColormap(string name)
		{
			throw new NotImplementedException();
		}

		public static Material LoadMaterial(string name)
		{
			throw new NotImplementedException();
		}

		protected override uint LoadTexture(string filename)
		{
			throw new NotImplementedException();
		}
	}
}
