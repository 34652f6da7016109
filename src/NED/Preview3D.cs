using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's textured, lit 3D preview of the level.
	/// </summary>
	public class Preview3D : UserControl
	{
		public PreviewRenderer renderer;

		public void ShowPreview()
		{
			throw new NotImplementedException();
		}

		public void ReloadLevel()
		{
			throw new NotImplementedException();
		}

		public void Redraw()
		{
			throw new NotImplementedException();
		}

		public void Process()
		{
			throw new NotImplementedException();
		}

		public void SetCam(Vec3 pos, Orient orient)
		{
			throw new NotImplementedException();
		}

		public void AddSector(JKSector sec)
		{
			throw new NotImplementedException();
		}

		public void UpdateSector(JKSector sec)
		{
			throw new NotImplementedException();
		}

		public void DeleteSector(JKSector sec)
		{
			throw new NotImplementedException();
		}

		public void AddThing(JKThing th)
		{
			throw new NotImplementedException();
		}

		public void UpdateThing(JKThing th)
		{
			throw new NotImplementedException();
		}

		public void DeleteThing(JKThing th)
		{
			throw new NotImplementedException();
		}
	}
}
