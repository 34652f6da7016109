using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's textured, lit 3D preview of the level ("3D Preview" tab). The renderer is made
	/// when the control is first shown; the editor's loop calls Process, which moves the camera by
	/// the keys held and draws again when something changed.
	/// Keys (while the preview has the focus): W/S or Up/Down move, A/D strafe, Left/Right turn,
	/// Q/E or PgUp/PgDn up and down, Shift moves faster. Dragging with the left button looks
	/// around, the wheel moves forward and back.
	/// </summary>
	public class Preview3D : UserControl
	{
		public PreviewRenderer renderer;

		/// <summary>Set when the picture must be drawn again.</summary>
		public bool Dirty = true;

		readonly HashSet<Keys> keysDown = new HashSet<Keys>();
		bool looking;
		Point lookOrg;
		long lastTimestamp;
		bool initFailed;

		public Preview3D()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.Selectable, true);
			Name = "Preview3D";
			Size = new Size(417, 316);
			TabStop = true;
		}

		JKLevel Level { get { return GlobalVars.Level; } }

		/// <summary>Makes the renderer once the control has a window and a size.</summary>
		void InitRenderer()
		{
			if (renderer != null || initFailed || !IsHandleCreated || ClientSize.Width <= 0 || ClientSize.Height <= 0)
				return;
			try
			{
				renderer = new PreviewRenderer(this);
				using (renderer.Context)
				{
					renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
					gl.FrontFace(gl.CCW);
				}
				renderer.Level = Level;
				ApplySettings();
				PlaceCamera();
				Dirty = true;
			}
			catch (Exception ex)
			{
				initFailed = true;
				renderer = null;
				Utils.PanMessage(Utils.MessageType.Error, "3D preview: " + ex.Message);
			}
		}

		void ApplySettings()
		{
			if (renderer == null)
				return;
			renderer.SetGamma(GlobalVars.P3DGamma);
			renderer.FullLit = GlobalVars.P3DFullLit;
			renderer.ColoredLights = GlobalVars.P3DColoredLights;
			renderer.VisibleLayersOnly = GlobalVars.P3DVisLayers;
			renderer.ShowThings = GlobalVars.P3DThings;
			renderer.ShowWeirdAdjoins = GlobalVars.NedMain != null && GlobalVars.NedMain.ShowWeirdAdjoins;
		}

		/// <summary>
		/// Puts the camera where the player starts (the first thing, at eye height) or, in a level
		/// without things, in the middle of the first sector.
		/// </summary>
		void PlaceCamera()
		{
			if (renderer == null)
				return;
			if (Level.things.Count > 0)
			{
				JKThing th = Level.things[0];
				renderer.CamPos = th.pos + new Vec3(0, 0, 0.04);
				renderer.CamOrient = new Orient(0, th.orient.yaw, 0);
			}
			else if (Level.sectors.Count > 0)
			{
				renderer.CamPos = Utils.FindCenter(Level.sectors[0]);
				renderer.CamOrient = Orient.Zero;
			}
		}

		/// <summary>Brings the preview forward (F12) and gives it the focus.</summary>
		public void ShowPreview()
		{
			NedMain ned = GlobalVars.NedMain;
			if (ned != null)
				ned.tabControl2.SelectedTab = ned.tab3dPreview;
			if (!Visible)
				Show();
			InitRenderer();
			Focus();
			Dirty = true;
			Redraw();
		}

		/// <summary>Takes the level again: settings, textures, the things' models; the camera only when it has none.</summary>
		public void ReloadLevel()
		{
			if (renderer != null)
			{
				using (renderer.Context)
					renderer.ReloadTextures();
				renderer.Level = Level;
				ApplySettings();
			}
			else
			{
				PreviewRenderer.ClearResourceCache();
			}
			LoadThingModels();
			Dirty = true;
		}

		/// <summary>Loads the models of the things when things are shown (the map view may not need them).</summary>
		void LoadThingModels()
		{
			NedMain ned = GlobalVars.NedMain;
			if (ned == null || !GlobalVars.P3DThings)
				return;
			foreach (JKThing th in Level.things)
				ned.LoadThing3DO(th, false);
		}

		/// <summary>Draws now (inside the renderer's context), when the preview is shown.</summary>
		public void Redraw()
		{
			if (renderer == null || !Visible || ClientSize.Width <= 0 || ClientSize.Height <= 0)
				return;
			ApplySettings();
			renderer.Level = Level;
			using (renderer.Context)
			{
				renderer.PushFBO(renderer.fbo, renderer, ClientSize.Width, ClientSize.Height, 4);
				gl.Viewport(0, 0, ClientSize.Width, ClientSize.Height);
				gl.ClearColor(GlobalVars.clMapBack);
				gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
				renderer.Redraw();
				renderer.PopFBO(new RendererBase.FinishFBOStruct { resolveOverride = 0 });
				gl.SwapBuffers(renderer.hDC);
			}
			Dirty = false;
		}

		/// <summary>Called on every tick of the editor's loop.</summary>
		public void Process()
		{
			long now = PerfTimer.Timestamp;
			double dt = lastTimestamp == 0 ? 0 : PerfTimer.TimeBetween(lastTimestamp, now);
			lastTimestamp = now;
			if (!Visible)
				return;
			InitRenderer();
			if (renderer == null)
				return;
			if (dt > 0.1)
				dt = 0.1;
			if (Focused && keysDown.Count > 0 && dt > 0)
				MoveByKeys(dt);
			if (Dirty)
				Redraw();
		}

		void MoveByKeys(double dt)
		{
			bool fast = keysDown.Contains(Keys.ShiftKey);
			// P3DStep is the distance of one step; a held key moves ten steps a second.
			double step = GlobalVars.P3DStep * 10.0 * dt * (fast ? 4.0 : 1.0);
			double turn = 90.0 * dt * (fast ? 2.0 : 1.0);
			Orient o = renderer.CamOrient;
			Vec3 fwd = new Orient(0, o.yaw, 0).Forward;
			Vec3 right = new Orient(0, o.yaw, 0).Right;
			Vec3 move = Vec3.Zero;
			if (keysDown.Contains(Keys.W) || keysDown.Contains(Keys.Up)) move += fwd;
			if (keysDown.Contains(Keys.S) || keysDown.Contains(Keys.Down)) move -= fwd;
			if (keysDown.Contains(Keys.D)) move += right;
			if (keysDown.Contains(Keys.A)) move -= right;
			if (keysDown.Contains(Keys.E) || keysDown.Contains(Keys.PageUp)) move += Vec3.PosZ;
			if (keysDown.Contains(Keys.Q) || keysDown.Contains(Keys.PageDown)) move -= Vec3.PosZ;
			if (keysDown.Contains(Keys.Left)) o.yaw += turn;
			if (keysDown.Contains(Keys.Right)) o.yaw -= turn;
			if (move != Vec3.Zero)
				renderer.CamPos += move * step;
			renderer.CamOrient = o;
			Dirty = true;
		}

		/// <summary>Sets the camera (the tools panel, and the game's camera while it runs).</summary>
		public void SetCam(Vec3 pos, Orient orient)
		{
			InitRenderer();
			if (renderer == null)
				return;
			renderer.CamPos = pos;
			renderer.CamOrient = orient;
			Dirty = true;
		}

		public void AddSector(JKSector sec)
		{
			Dirty = true;
		}

		public void UpdateSector(JKSector sec)
		{
			Dirty = true;
		}

		public void DeleteSector(JKSector sec)
		{
			Dirty = true;
		}

		public void AddThing(JKThing th)
		{
			if (GlobalVars.P3DThings && GlobalVars.NedMain != null)
				GlobalVars.NedMain.LoadThing3DO(th, false);
			Dirty = true;
		}

		public void UpdateThing(JKThing th)
		{
			AddThing(th);
		}

		public void DeleteThing(JKThing th)
		{
			Dirty = true;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// The arrows would otherwise move the focus to the next control.
			switch (keyData & Keys.KeyCode)
			{
			case Keys.Up:
			case Keys.Down:
			case Keys.Left:
			case Keys.Right:
				return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			keysDown.Add(e.KeyCode);
			if (e.KeyCode == Keys.Home)
			{
				PlaceCamera();
				Dirty = true;
			}
			e.Handled = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			keysDown.Remove(e.KeyCode);
			e.Handled = true;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			keysDown.Clear();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button == MouseButtons.Left)
			{
				looking = true;
				lookOrg = e.Location;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!looking || renderer == null)
				return;
			Orient o = renderer.CamOrient;
			o.yaw -= (e.X - lookOrg.X) * 0.4;
			o.pitch = Math.Max(-89, Math.Min(89, o.pitch - (e.Y - lookOrg.Y) * 0.4));
			renderer.CamOrient = o;
			lookOrg = e.Location;
			Dirty = true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			looking = false;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (renderer == null)
				return;
			renderer.CamPos += renderer.CamOrient.Forward * (GlobalVars.P3DStep * 2.0 * Math.Sign(e.Delta));
			Dirty = true;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (renderer != null)
			{
				using (renderer.Context)
					renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
			}
			Dirty = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (renderer != null)
			{
				Dirty = true;
				Redraw();
			}
			else
			{
				e.Graphics.FillRectangle(new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(30, 5, 0), Color.Black), ClientRectangle);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && renderer != null)
			{
				renderer.Dispose();
				renderer = null;
			}
			base.Dispose(disposing);
		}
	}
}
