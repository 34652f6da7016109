using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED {
public partial class NedMain : BaseForm {
	[Flags]
	public enum ToolAxis { X = 1, Y = 2, Z = 4, Grid = 8, TX = 16 };

	public class ExtraVertex : Vertex {
		public string Name;
	}

	public class ExtraLine {
		public Vec3 v1, v2;
		public string Name;
	}

	public class ExtraPolygon : Polygon {
		public string Name;
	}

	/// <summary>True when the Cur_* indices of the current map_mode point at an existing object.</summary>
	public bool IsSelValid {
		get { throw new NotImplementedException(); }
	}

	public void SetMapMode(MapMode mode) {
		throw new NotImplementedException();
	}

	public void SetCurSC(int sc) {
		throw new NotImplementedException();
	}

	public void SetCurSF(int sc, int sf) {
		throw new NotImplementedException();
	}

	public void SetCurED(int sc, int sf, int ed) {
		throw new NotImplementedException();
	}

	public void SetCurVX(int sc, int vx) {
		throw new NotImplementedException();
	}

	public void SetCurTH(int th) {
		throw new NotImplementedException();
	}

	/// <summary>fr -1 selects the thing itself.</summary>
	public void SetCurFR(int th, int fr) {
		throw new NotImplementedException();
	}

	public void SetCurLT(int lt) {
		throw new NotImplementedException();
	}

	public void SetCurEX(int ex) {
		throw new NotImplementedException();
	}

	/// <summary>Resets selections and panels after a level is made or loaded; the camera only when resetView.</summary>
	public void ResetEditor(bool resetView) {
		throw new NotImplementedException();
	}

	/// <summary>Drops the multi-selection entries that no longer exist (after an undo).</summary>
	public void VerifyMultiSelection() {
		throw new NotImplementedException();
	}

	/// <summary>Loads the current object into the item editor.</summary>
	public void EditObject() {
		throw new NotImplementedException();
	}

	public void FireOnExtraMove(object ex, bool continued) {
		if (OnExtraMove != null)
			OnExtraMove(ex, continued);
	}

	public void RotateObject(double angle, ToolAxis axis) {
		throw new NotImplementedException();
	}

	public void FlipObject(ToolAxis axis) {
		throw new NotImplementedException();
	}

	public void ScaleObject(double factor, ToolAxis axis) {
		throw new NotImplementedException();
	}

	public void TranslateObject(Vec3 offset) {
		throw new NotImplementedException();
	}

	public void MakeDoor() {
		throw new NotImplementedException();
	}
}
}
