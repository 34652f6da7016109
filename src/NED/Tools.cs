/*
 * A docked panel of editing tools with three tab pages: transformations, misc, and grid/camera.
 * Button handlers parse numbers from text boxes and pass them to the main editor window, the level
 * or the 3D preview, all reached through GlobalVars. Within the editor, that global state is the
 * only link between this panel and its targets. A 250 ms timer runs only while the grid/camera
 * page is selected and, if live update is checked, copies renderer and camera values back into the
 * boxes. InitializeComponent must run first, since every handler reads the controls it creates.
 */
using Valvilio.NED;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#pragma warning disable
// too many incorrect warnings on nullability

namespace Valvilio.NED
{
    /// <summary>
    /// Tools panel.
    /// </summary>
    public class Tools : UserControl
    {
        //////////////////////////////////////////////////////////////////////////
        // construction

        public Tools()
        {
            // Builds the controls and wires their events; handlers below assume these fields are
            // set.
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////
        // accessors

        public void Show()
        {
            // Having the same signature, this hides Control.Show rather than overriding it, so
            // calls through a Control reference still run the base. It does not change visibility;
            // it only switches the main window's tab control to the tools tab, and does nothing
            // while the main window is unset.
            if (GlobalVars.NedMain != null)
                GlobalVars.NedMain.tabControl1.SelectedTab = GlobalVars.NedMain.tabTools;
        }

        /// <summary>
        /// Maps the checked radio button in the axis group to one axis value; the first checked
        /// button in X, Y, Z, Grid order wins.
        /// </summary>
        NedMain.ToolAxis RGIndex
        {
            get
            {
                if (RBXAxis.Checked)
                    return NedMain.ToolAxis.X;
                else if (RBYAxis.Checked)
                    return NedMain.ToolAxis.Y;
                else if (RBZAxis.Checked)
                    return NedMain.ToolAxis.Z;
                else if (RBGrid.Checked)
                    return NedMain.ToolAxis.Grid;
                // Reached only if no radio button is checked; the zero value then goes to the
                // callers unchanged.
                return 0;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        // event handlers
        private void BNRotate_Click(object sender, EventArgs e)
        {
            double angle;
            // Unparsable angle text cancels the rotation entirely, unlike translation, which falls
            // back to zero.
            if (!double.TryParse(EBAngle.Text, out angle))
                return;
            GlobalVars.NedMain.RotateObject(angle, RGIndex);
        }

        private void BNFlip_Click(object sender, EventArgs e)
        {
            GlobalVars.NedMain.FlipObject(RGIndex);
        }

        /// <summary>
        /// Scale uses flag bits: TX adds texture scaling, and the axis bit is added only when the
        /// scale-all box is unchecked. Example: textures checked, scale-all unchecked, Y selected
        /// gives TX|Y; the default state (scale-all checked, textures unchecked) gives 0.
        /// </summary>
        private void BNScale_Click(object sender, EventArgs e)
        {
            double sfactor;
            if (!double.TryParse(EBSfactor.Text, out sfactor))
                return;

            NedMain.ToolAxis index = 0;
            if (CBScaleTX.Checked)
                index |= NedMain.ToolAxis.TX;
            if (!CBScaleXYZ.Checked)
                index |= RGIndex;
            GlobalVars.NedMain.ScaleObject(sfactor, index);
        }

        private void BNTranslate_Click(object sender, EventArgs e)
        {
            // TryParse writes 0 to its out value on failure, so a box with bad text moves the
            // object by 0 on that axis.
            Vec3 offset = Vec3.Zero;
            double.TryParse(EBDX.Text, out offset.x);
            double.TryParse(EBDY.Text, out offset.y);
            double.TryParse(EBDZ.Text, out offset.z);
            GlobalVars.NedMain.TranslateObject(offset);
        }

        public JKLevel level
        {
            // Read from GlobalVars on every access, so it always reflects the currently loaded
            // level.
            get { return GlobalVars.Level; }
        }

        /// <summary>
        /// recalculate all surfaces
        /// </summary>
        private void BNStraighten_Click(object sender, EventArgs e)
        {
            // Calls RecalcAll on every surface of every sector, then reloads the preview so it
            // shows the recalculated surfaces.
            foreach (JKSector s in level.sectors)
                foreach (JKSurface surf in s.surfaces)
                    surf.RecalcAll();
            GlobalVars.Preview3D.ReloadLevel();
            GlobalVars.NedMain.LevelChanged(false);
        }

        private void BNDoor_Click(object sender, EventArgs e)
        {
            GlobalVars.NedMain.MakeDoor();
        }

        private void BNCalcAngle_Click(object sender, EventArgs e)
        {
            // The angle box text is the starting value; CalcAngle may replace it through ref, and
            // the result is written back into the box for a later Rotate.
            double angle = 0;
            double.TryParse(EBAngle.Text, out angle);
            GlobalVars.NedMain.CalcAngle(ref angle);
            EBAngle.Text = angle.ToString();

            // After preparing the angle, it switches the axis choice to Grid and the map to Sector
            // mode.
            RBGrid.Checked = true;
            GlobalVars.NedMain.SetMapMode(NedMain.MapMode.Sector);
        }

        /// <summary>
        /// set grid position & orientation
        /// </summary>
        private void BNSetGrid_Click(object sender, EventArgs e)
        {
            Renderer r = GlobalVars.NedMain.renderer;
            // Parses straight into the renderer's grid position fields, so bad text sets that
            // coordinate to 0.
            double.TryParse(EBGridX.Text, out r.GridPos.x);
            double.TryParse(EBGridY.Text, out r.GridPos.y);
            double.TryParse(EBGridZ.Text, out r.GridPos.z);

            Orient orient = Orient.Zero;
            double.TryParse(EBGridPCH.Text, out orient.pitch);
            double.TryParse(EBGridYAW.Text, out orient.yaw);
            double.TryParse(EBGridROL.Text, out orient.roll);
            Vec3 rotX = Vec3.PosX;
            Vec3 rotY = Vec3.PosY;
            Vec3 rotZ = Vec3.PosZ;
            // Each basis vector is rotated by pitch, then roll, then yaw, as three separate calls
            // in that order. Changing the order changes the resulting orientation.
            Utils.RotateVector(ref rotX, orient.pitch, 0, 0);
            Utils.RotateVector(ref rotX, 0, orient.roll, 0);
            Utils.RotateVector(ref rotX, 0, 0, orient.yaw);
            Utils.RotateVector(ref rotY, orient.pitch, 0, 0);
            Utils.RotateVector(ref rotY, 0, orient.roll, 0);
            Utils.RotateVector(ref rotY, 0, 0, orient.yaw);
            Utils.RotateVector(ref rotZ, orient.pitch, 0, 0);
            Utils.RotateVector(ref rotZ, 0, orient.roll, 0);
            Utils.RotateVector(ref rotZ, 0, 0, orient.yaw);
            // The rotated Z axis becomes the grid normal and the rotated X axis the grid's X
            // direction.
            r.SetGridNormal(rotZ);
            r.SetGridXNormal(rotX);
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            Vec3 campos = new Vec3();
            double.TryParse(EBCamX.Text, out campos.x);
            double.TryParse(EBCamY.Text, out campos.y);
            double.TryParse(EBCamZ.Text, out campos.z);

            // Any camera box that fails to parse contributes 0 to the position or angle.
            Orient orient = Orient.Zero;
            double.TryParse(EBCamPCH.Text, out orient.pitch);
            double.TryParse(EBCamYAW.Text, out orient.yaw);
            double.TryParse(EBCamROL.Text, out orient.roll);

            GlobalVars.NedMain.SetCam(campos, orient);
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            Vec3 preview3dpos = new Vec3();
            double.TryParse(EBP3DX.Text, out preview3dpos.x);
            double.TryParse(EBP3DY.Text, out preview3dpos.y);
            double.TryParse(EBP3DZ.Text, out preview3dpos.z);

            // The preview page has no roll box, so roll stays at the zero from Orient.Zero.
            Orient orient = Orient.Zero;
            double.TryParse(EBP3DPCH.Text, out orient.pitch);
            double.TryParse(EBP3DYAW.Text, out orient.yaw);

            GlobalVars.Preview3D.SetCam(preview3dpos, orient);
        }

        private void Pages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ties the refresh timer to the grid/camera page so it runs only while that page is
            // shown.
            timer1.Enabled = Pages.SelectedTab == GridNCamera;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!CBLiveUpdate.Checked)
                return;
            // Skips refreshing while any box on the page has focus, so text the user is typing is
            // not overwritten.
            if (GridNCamera.ContainsFocus)
                return;

            NedMain main = GlobalVars.NedMain;
            if (main == null)
                return;
            Renderer renderer = main.renderer;
            if (renderer == null)
                return;

            EBGridX.Text = renderer.GridPos.x.ToString();       
            EBGridY.Text = renderer.GridPos.y.ToString();       
            EBGridZ.Text = renderer.GridPos.z.ToString();       
            EBCamX.Text = renderer.CamPos.x.ToString();       
            EBCamY.Text = renderer.CamPos.y.ToString();       
            EBCamZ.Text = renderer.CamPos.z.ToString();       

            Orient orient = main.camOrient;
            EBCamPCH.Text = orient.pitch.ToString();
            EBCamYAW.Text = orient.yaw.ToString();
            EBCamROL.Text = orient.roll.ToString();

            // If the preview or its renderer is missing, the preview boxes show zeros.
            Vec3 pos = Vec3.Zero;
            Orient camOrient = Orient.Zero;
            if (GlobalVars.Preview3D != null && GlobalVars.Preview3D.renderer != null)
            {
                pos = GlobalVars.Preview3D.renderer.CamPos;
                camOrient =  GlobalVars.Preview3D.renderer.CamOrient;
            }
            EBP3DX.Text = pos.x.ToString();
            EBP3DY.Text = pos.y.ToString();
            EBP3DZ.Text = pos.z.ToString();
            EBP3DPCH.Text = camOrient.pitch.ToString();
            EBP3DYAW.Text = camOrient.yaw.ToString();
        }

        private void Pages_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {

        }

        private void Pages_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Pages_KeyUp(object sender, KeyEventArgs e)
        {

        }

        //////////////////////////////////////////////////////////////////////////
        // designer

        protected override void Dispose(bool disposing)
        {
            // components owns the timer, so disposing it also stops and releases the timer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, sets its layout and defaults (X axis selected, scale-all checked,
        /// scale factor 1, other numeric boxes 0), and hooks up the event handlers. It also sets
        /// the timer interval to 250 ms; the timer starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.Pages = new TabControl();
            this.PGTrans = new TabPage();
            this.BNScale = new Button();
            this.BNFlip = new Button();
            this.BNRotate = new Button();
            this.BNTranslate = new Button();
            this.CBScaleXYZ = new CheckBox();
            this.CBScaleTX = new CheckBox();
            this.EBSfactor = new TextBox();
            this.label5 = new Label();
            this.EBAngle = new TextBox();
            this.label4 = new Label();
            this.BNCalcAngle = new Button();
            this.EBDZ = new TextBox();
            this.label3 = new Label();
            this.EBDY = new TextBox();
            this.label2 = new Label();
            this.EBDX = new TextBox();
            this.label1 = new Label();
            this.RGAxis = new GroupBox();
            this.RBGrid = new RadioButton();
            this.RBZAxis = new RadioButton();
            this.RBYAxis = new RadioButton();
            this.RBXAxis = new RadioButton();
            this.PDoor = new TabPage();
            this.BNStraighten = new Button();
            this.BNDoor = new Button();
            this.GridNCamera = new TabPage();
            this.CBLiveUpdate = new CheckBox();
            this.Button2 = new Button();
            this.Button1 = new Button();
            this.BNSetGrid = new Button();
            this.EBP3DYAW = new TextBox();
            this.EBP3DPCH = new TextBox();
            this.label9 = new Label();
            this.EBCamROL = new TextBox();
            this.EBCamYAW = new TextBox();
            this.EBCamPCH = new TextBox();
            this.label10 = new Label();
            this.EBGridROL = new TextBox();
            this.EBGridYAW = new TextBox();
            this.EBGridPCH = new TextBox();
            this.label11 = new Label();
            this.EBP3DZ = new TextBox();
            this.EBP3DY = new TextBox();
            this.EBP3DX = new TextBox();
            this.label8 = new Label();
            this.EBCamZ = new TextBox();
            this.EBCamY = new TextBox();
            this.EBCamX = new TextBox();
            this.label7 = new Label();
            this.EBGridZ = new TextBox();
            this.EBGridY = new TextBox();
            this.EBGridX = new TextBox();
            this.label6 = new Label();
            this.timer1 = new Timer(this.components);
            this.Pages.SuspendLayout();
            this.PGTrans.SuspendLayout();
            this.RGAxis.SuspendLayout();
            this.PDoor.SuspendLayout();
            this.GridNCamera.SuspendLayout();
            this.SuspendLayout();
            // 
            // Pages
            // 
            this.Pages.Controls.Add(this.PGTrans);
            this.Pages.Controls.Add(this.PDoor);
            this.Pages.Controls.Add(this.GridNCamera);
            this.Pages.Dock = DockStyle.Fill;
            this.Pages.Location = new Point(0, 0);
            this.Pages.Multiline = true;
            this.Pages.Name = "Pages";
            this.Pages.SelectedIndex = 0;
            this.Pages.Size = new Size(244, 482);
            this.Pages.TabIndex = 0;
            this.Pages.SelectedIndexChanged += new EventHandler(this.Pages_SelectedIndexChanged);
            this.Pages.KeyDown += new KeyEventHandler(this.Pages_KeyDown);
            this.Pages.KeyUp += new KeyEventHandler(this.Pages_KeyUp);
            this.Pages.PreviewKeyDown += new PreviewKeyDownEventHandler(this.Pages_PreviewKeyDown);
            // 
            // PGTrans
            // 
            this.PGTrans.Controls.Add(this.BNScale);
            this.PGTrans.Controls.Add(this.BNFlip);
            this.PGTrans.Controls.Add(this.BNRotate);
            this.PGTrans.Controls.Add(this.BNTranslate);
            this.PGTrans.Controls.Add(this.CBScaleXYZ);
            this.PGTrans.Controls.Add(this.CBScaleTX);
            this.PGTrans.Controls.Add(this.EBSfactor);
            this.PGTrans.Controls.Add(this.label5);
            this.PGTrans.Controls.Add(this.EBAngle);
            this.PGTrans.Controls.Add(this.label4);
            this.PGTrans.Controls.Add(this.BNCalcAngle);
            this.PGTrans.Controls.Add(this.EBDZ);
            this.PGTrans.Controls.Add(this.label3);
            this.PGTrans.Controls.Add(this.EBDY);
            this.PGTrans.Controls.Add(this.label2);
            this.PGTrans.Controls.Add(this.EBDX);
            this.PGTrans.Controls.Add(this.label1);
            this.PGTrans.Controls.Add(this.RGAxis);
            this.PGTrans.Location = new Point(4, 22);
            this.PGTrans.Name = "PGTrans";
            this.PGTrans.Padding = new Padding(3);
            this.PGTrans.Size = new Size(236, 456);
            this.PGTrans.TabIndex = 0;
            this.PGTrans.Text = "Transformations";
            this.PGTrans.UseVisualStyleBackColor = true;
            // 
            // BNScale
            // 
            this.BNScale.Location = new Point(78, 217);
            this.BNScale.Name = "BNScale";
            this.BNScale.Size = new Size(75, 23);
            this.BNScale.TabIndex = 17;
            this.BNScale.Text = "Scale";
            this.BNScale.UseVisualStyleBackColor = true;
            this.BNScale.Click += new EventHandler(this.BNScale_Click);
            // 
            // BNFlip
            // 
            this.BNFlip.Location = new Point(63, 110);
            this.BNFlip.Name = "BNFlip";
            this.BNFlip.Size = new Size(75, 23);
            this.BNFlip.TabIndex = 16;
            this.BNFlip.Text = "Flip";
            this.BNFlip.UseVisualStyleBackColor = true;
            this.BNFlip.Click += new EventHandler(this.BNFlip_Click);
            // 
            // BNRotate
            // 
            this.BNRotate.Location = new Point(74, 158);
            this.BNRotate.Name = "BNRotate";
            this.BNRotate.Size = new Size(75, 23);
            this.BNRotate.TabIndex = 15;
            this.BNRotate.Text = "Rotate";
            this.BNRotate.UseVisualStyleBackColor = true;
            this.BNRotate.Click += new EventHandler(this.BNRotate_Click);
            // 
            // BNTranslate
            // 
            this.BNTranslate.Location = new Point(7, 376);
            this.BNTranslate.Name = "BNTranslate";
            this.BNTranslate.Size = new Size(75, 23);
            this.BNTranslate.TabIndex = 14;
            this.BNTranslate.Text = "Translate";
            this.BNTranslate.UseVisualStyleBackColor = true;
            this.BNTranslate.Click += new EventHandler(this.BNTranslate_Click);
            // 
            // CBScaleXYZ
            // 
            this.CBScaleXYZ.AutoSize = true;
            this.CBScaleXYZ.Checked = true;
            this.CBScaleXYZ.CheckState = CheckState.Checked;
            this.CBScaleXYZ.Location = new Point(7, 268);
            this.CBScaleXYZ.Name = "CBScaleXYZ";
            this.CBScaleXYZ.Size = new Size(170, 17);
            this.CBScaleXYZ.TabIndex = 13;
            this.CBScaleXYZ.Text = "Ignore axis setting, scale on all";
            this.CBScaleXYZ.UseVisualStyleBackColor = true;
            // 
            // CBScaleTX
            // 
            this.CBScaleTX.AutoSize = true;
            this.CBScaleTX.Location = new Point(7, 245);
            this.CBScaleTX.Name = "CBScaleTX";
            this.CBScaleTX.Size = new Size(93, 17);
            this.CBScaleTX.TabIndex = 12;
            this.CBScaleTX.Text = "Scale textures";
            this.CBScaleTX.UseVisualStyleBackColor = true;
            // 
            // EBSfactor
            // 
            this.EBSfactor.Location = new Point(7, 219);
            this.EBSfactor.Name = "EBSfactor";
            this.EBSfactor.Size = new Size(61, 20);
            this.EBSfactor.TabIndex = 11;
            this.EBSfactor.Text = "1";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(4, 203);
            this.label5.Name = "label5";
            this.label5.Size = new Size(64, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Scale factor";
            // 
            // EBAngle
            // 
            this.EBAngle.Location = new Point(7, 160);
            this.EBAngle.Name = "EBAngle";
            this.EBAngle.Size = new Size(61, 20);
            this.EBAngle.TabIndex = 9;
            this.EBAngle.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(4, 144);
            this.label4.Name = "label4";
            this.label4.Size = new Size(34, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Angle";
            // 
            // BNCalcAngle
            // 
            this.BNCalcAngle.Location = new Point(3, 113);
            this.BNCalcAngle.Name = "BNCalcAngle";
            this.BNCalcAngle.Size = new Size(46, 17);
            this.BNCalcAngle.TabIndex = 7;
            this.BNCalcAngle.Text = "Prep";
            this.BNCalcAngle.UseVisualStyleBackColor = true;
            this.BNCalcAngle.Click += new EventHandler(this.BNCalcAngle_Click);
            // 
            // EBDZ
            // 
            this.EBDZ.Location = new Point(145, 340);
            this.EBDZ.Name = "EBDZ";
            this.EBDZ.Size = new Size(61, 20);
            this.EBDZ.TabIndex = 6;
            this.EBDZ.Text = "0";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(142, 324);
            this.label3.Name = "label3";
            this.label3.Size = new Size(42, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Delta Z";
            // 
            // EBDY
            // 
            this.EBDY.Location = new Point(78, 340);
            this.EBDY.Name = "EBDY";
            this.EBDY.Size = new Size(61, 20);
            this.EBDY.TabIndex = 4;
            this.EBDY.Text = "0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(75, 324);
            this.label2.Name = "label2";
            this.label2.Size = new Size(42, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Delta Y";
            // 
            // EBDX
            // 
            this.EBDX.Location = new Point(11, 340);
            this.EBDX.Name = "EBDX";
            this.EBDX.Size = new Size(61, 20);
            this.EBDX.TabIndex = 2;
            this.EBDX.Text = "0";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 324);
            this.label1.Name = "label1";
            this.label1.Size = new Size(42, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Delta X";
            // 
            // RGAxis
            // 
            this.RGAxis.Controls.Add(this.RBGrid);
            this.RGAxis.Controls.Add(this.RBZAxis);
            this.RGAxis.Controls.Add(this.RBYAxis);
            this.RGAxis.Controls.Add(this.RBXAxis);
            this.RGAxis.Location = new Point(7, 7);
            this.RGAxis.Name = "RGAxis";
            this.RGAxis.Size = new Size(150, 100);
            this.RGAxis.TabIndex = 0;
            this.RGAxis.TabStop = false;
            this.RGAxis.Text = "Rotate/Flip/Scale around";
            // 
            // RBGrid
            // 
            this.RBGrid.AutoSize = true;
            this.RBGrid.Location = new Point(6, 76);
            this.RBGrid.Name = "RBGrid";
            this.RBGrid.Size = new Size(44, 17);
            this.RBGrid.TabIndex = 3;
            this.RBGrid.Text = "Grid";
            this.RBGrid.UseVisualStyleBackColor = true;
            // 
            // RBZAxis
            // 
            this.RBZAxis.AutoSize = true;
            this.RBZAxis.Location = new Point(6, 57);
            this.RBZAxis.Name = "RBZAxis";
            this.RBZAxis.Size = new Size(54, 17);
            this.RBZAxis.TabIndex = 2;
            this.RBZAxis.Text = "Z Axis";
            this.RBZAxis.UseVisualStyleBackColor = true;
            // 
            // RBYAxis
            // 
            this.RBYAxis.AutoSize = true;
            this.RBYAxis.Location = new Point(6, 38);
            this.RBYAxis.Name = "RBYAxis";
            this.RBYAxis.Size = new Size(54, 17);
            this.RBYAxis.TabIndex = 1;
            this.RBYAxis.Text = "Y Axis";
            this.RBYAxis.UseVisualStyleBackColor = true;
            // 
            // RBXAxis
            // 
            this.RBXAxis.AutoSize = true;
            this.RBXAxis.Checked = true;
            this.RBXAxis.Location = new Point(6, 19);
            this.RBXAxis.Name = "RBXAxis";
            this.RBXAxis.Size = new Size(54, 17);
            this.RBXAxis.TabIndex = 0;
            this.RBXAxis.TabStop = true;
            this.RBXAxis.Text = "X Axis";
            this.RBXAxis.UseVisualStyleBackColor = true;
            // 
            // PDoor
            // 
            this.PDoor.Controls.Add(this.BNStraighten);
            this.PDoor.Controls.Add(this.BNDoor);
            this.PDoor.Location = new Point(4, 22);
            this.PDoor.Name = "PDoor";
            this.PDoor.Padding = new Padding(3);
            this.PDoor.Size = new Size(236, 456);
            this.PDoor.TabIndex = 1;
            this.PDoor.Text = "Misc";
            this.PDoor.UseVisualStyleBackColor = true;
            // 
            // BNStraighten
            // 
            this.BNStraighten.Location = new Point(17, 91);
            this.BNStraighten.Name = "BNStraighten";
            this.BNStraighten.Size = new Size(125, 23);
            this.BNStraighten.TabIndex = 1;
            this.BNStraighten.Text = "Straighen All textures";
            this.BNStraighten.UseVisualStyleBackColor = true;
            this.BNStraighten.Click += new EventHandler(this.BNStraighten_Click);
            // 
            // BNDoor
            // 
            this.BNDoor.Location = new Point(17, 39);
            this.BNDoor.Name = "BNDoor";
            this.BNDoor.Size = new Size(75, 23);
            this.BNDoor.TabIndex = 0;
            this.BNDoor.Text = "Make door";
            this.BNDoor.UseVisualStyleBackColor = true;
            this.BNDoor.Click += new EventHandler(this.BNDoor_Click);
            // 
            // GridNCamera
            // 
            this.GridNCamera.Controls.Add(this.CBLiveUpdate);
            this.GridNCamera.Controls.Add(this.Button2);
            this.GridNCamera.Controls.Add(this.Button1);
            this.GridNCamera.Controls.Add(this.BNSetGrid);
            this.GridNCamera.Controls.Add(this.EBP3DYAW);
            this.GridNCamera.Controls.Add(this.EBP3DPCH);
            this.GridNCamera.Controls.Add(this.label9);
            this.GridNCamera.Controls.Add(this.EBCamROL);
            this.GridNCamera.Controls.Add(this.EBCamYAW);
            this.GridNCamera.Controls.Add(this.EBCamPCH);
            this.GridNCamera.Controls.Add(this.label10);
            this.GridNCamera.Controls.Add(this.EBGridROL);
            this.GridNCamera.Controls.Add(this.EBGridYAW);
            this.GridNCamera.Controls.Add(this.EBGridPCH);
            this.GridNCamera.Controls.Add(this.label11);
            this.GridNCamera.Controls.Add(this.EBP3DZ);
            this.GridNCamera.Controls.Add(this.EBP3DY);
            this.GridNCamera.Controls.Add(this.EBP3DX);
            this.GridNCamera.Controls.Add(this.label8);
            this.GridNCamera.Controls.Add(this.EBCamZ);
            this.GridNCamera.Controls.Add(this.EBCamY);
            this.GridNCamera.Controls.Add(this.EBCamX);
            this.GridNCamera.Controls.Add(this.label7);
            this.GridNCamera.Controls.Add(this.EBGridZ);
            this.GridNCamera.Controls.Add(this.EBGridY);
            this.GridNCamera.Controls.Add(this.EBGridX);
            this.GridNCamera.Controls.Add(this.label6);
            this.GridNCamera.Location = new Point(4, 22);
            this.GridNCamera.Name = "GridNCamera";
            this.GridNCamera.Size = new Size(236, 456);
            this.GridNCamera.TabIndex = 2;
            this.GridNCamera.Text = "Grid/Camera";
            this.GridNCamera.UseVisualStyleBackColor = true;
            // 
            // CBLiveUpdate
            // 
            this.CBLiveUpdate.AutoSize = true;
            this.CBLiveUpdate.Location = new Point(68, 3);
            this.CBLiveUpdate.Name = "CBLiveUpdate";
            this.CBLiveUpdate.Size = new Size(82, 17);
            this.CBLiveUpdate.TabIndex = 28;
            this.CBLiveUpdate.Text = "Live update";
            this.CBLiveUpdate.UseVisualStyleBackColor = true;
            // 
            // Button2
            // 
            this.Button2.Location = new Point(16, 421);
            this.Button2.Name = "Button2";
            this.Button2.Size = new Size(114, 23);
            this.Button2.TabIndex = 27;
            this.Button2.Text = "Set Preview Camera";
            this.Button2.UseVisualStyleBackColor = true;
            this.Button2.Click += new EventHandler(this.Button2_Click);
            // 
            // Button1
            // 
            this.Button1.Location = new Point(16, 271);
            this.Button1.Name = "Button1";
            this.Button1.Size = new Size(75, 23);
            this.Button1.TabIndex = 26;
            this.Button1.Text = "Set Camera";
            this.Button1.UseVisualStyleBackColor = true;
            this.Button1.Click += new EventHandler(this.Button1_Click);
            // 
            // BNSetGrid
            // 
            this.BNSetGrid.Location = new Point(16, 121);
            this.BNSetGrid.Name = "BNSetGrid";
            this.BNSetGrid.Size = new Size(75, 23);
            this.BNSetGrid.TabIndex = 25;
            this.BNSetGrid.Text = "Set Grid";
            this.BNSetGrid.UseVisualStyleBackColor = true;
            this.BNSetGrid.Click += new EventHandler(this.BNSetGrid_Click);
            // 
            // EBP3DYAW
            // 
            this.EBP3DYAW.Location = new Point(68, 395);
            this.EBP3DYAW.Name = "EBP3DYAW";
            this.EBP3DYAW.Size = new Size(46, 20);
            this.EBP3DYAW.TabIndex = 24;
            this.EBP3DYAW.Text = "0";
            // 
            // EBP3DPCH
            // 
            this.EBP3DPCH.Location = new Point(16, 395);
            this.EBP3DPCH.Name = "EBP3DPCH";
            this.EBP3DPCH.Size = new Size(46, 20);
            this.EBP3DPCH.TabIndex = 23;
            this.EBP3DPCH.Text = "0";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(13, 379);
            this.label9.Name = "label9";
            this.label9.Size = new Size(98, 13);
            this.label9.TabIndex = 22;
            this.label9.Text = "Preview PCH,YAW";
            // 
            // EBCamROL
            // 
            this.EBCamROL.Location = new Point(120, 245);
            this.EBCamROL.Name = "EBCamROL";
            this.EBCamROL.Size = new Size(46, 20);
            this.EBCamROL.TabIndex = 21;
            this.EBCamROL.Text = "0";
            // 
            // EBCamYAW
            // 
            this.EBCamYAW.Location = new Point(68, 245);
            this.EBCamYAW.Name = "EBCamYAW";
            this.EBCamYAW.Size = new Size(46, 20);
            this.EBCamYAW.TabIndex = 20;
            this.EBCamYAW.Text = "0";
            // 
            // EBCamPCH
            // 
            this.EBCamPCH.Location = new Point(16, 245);
            this.EBCamPCH.Name = "EBCamPCH";
            this.EBCamPCH.Size = new Size(46, 20);
            this.EBCamPCH.TabIndex = 19;
            this.EBCamPCH.Text = "0";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(13, 229);
            this.label10.Name = "label10";
            this.label10.Size = new Size(121, 13);
            this.label10.TabIndex = 18;
            this.label10.Text = "Camera PCH,YAW,ROL";
            // 
            // EBGridROL
            // 
            this.EBGridROL.Location = new Point(120, 95);
            this.EBGridROL.Name = "EBGridROL";
            this.EBGridROL.Size = new Size(46, 20);
            this.EBGridROL.TabIndex = 17;
            this.EBGridROL.Text = "0";
            // 
            // EBGridYAW
            // 
            this.EBGridYAW.Location = new Point(68, 95);
            this.EBGridYAW.Name = "EBGridYAW";
            this.EBGridYAW.Size = new Size(46, 20);
            this.EBGridYAW.TabIndex = 16;
            this.EBGridYAW.Text = "0";
            // 
            // EBGridPCH
            // 
            this.EBGridPCH.Location = new Point(16, 95);
            this.EBGridPCH.Name = "EBGridPCH";
            this.EBGridPCH.Size = new Size(46, 20);
            this.EBGridPCH.TabIndex = 15;
            this.EBGridPCH.Text = "0";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(13, 79);
            this.label11.Name = "label11";
            this.label11.Size = new Size(104, 13);
            this.label11.TabIndex = 14;
            this.label11.Text = "Grid PCH,YAW,ROL";
            // 
            // EBP3DZ
            // 
            this.EBP3DZ.Location = new Point(120, 347);
            this.EBP3DZ.Name = "EBP3DZ";
            this.EBP3DZ.Size = new Size(46, 20);
            this.EBP3DZ.TabIndex = 13;
            this.EBP3DZ.Text = "0";
            // 
            // EBP3DY
            // 
            this.EBP3DY.Location = new Point(68, 347);
            this.EBP3DY.Name = "EBP3DY";
            this.EBP3DY.Size = new Size(46, 20);
            this.EBP3DY.TabIndex = 12;
            this.EBP3DY.Text = "0";
            // 
            // EBP3DX
            // 
            this.EBP3DX.Location = new Point(16, 347);
            this.EBP3DX.Name = "EBP3DX";
            this.EBP3DX.Size = new Size(46, 20);
            this.EBP3DX.TabIndex = 11;
            this.EBP3DX.Text = "0";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(13, 331);
            this.label8.Name = "label8";
            this.label8.Size = new Size(75, 13);
            this.label8.TabIndex = 10;
            this.label8.Text = "Preview X,Y,Z";
            // 
            // EBCamZ
            // 
            this.EBCamZ.Location = new Point(120, 201);
            this.EBCamZ.Name = "EBCamZ";
            this.EBCamZ.Size = new Size(46, 20);
            this.EBCamZ.TabIndex = 9;
            this.EBCamZ.Text = "0";
            // 
            // EBCamY
            // 
            this.EBCamY.Location = new Point(68, 201);
            this.EBCamY.Name = "EBCamY";
            this.EBCamY.Size = new Size(46, 20);
            this.EBCamY.TabIndex = 8;
            this.EBCamY.Text = "0";
            // 
            // EBCamX
            // 
            this.EBCamX.Location = new Point(16, 201);
            this.EBCamX.Name = "EBCamX";
            this.EBCamX.Size = new Size(46, 20);
            this.EBCamX.TabIndex = 7;
            this.EBCamX.Text = "0";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(13, 185);
            this.label7.Name = "label7";
            this.label7.Size = new Size(73, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Camera X,Y,Z";
            // 
            // EBGridZ
            // 
            this.EBGridZ.Location = new Point(120, 47);
            this.EBGridZ.Name = "EBGridZ";
            this.EBGridZ.Size = new Size(46, 20);
            this.EBGridZ.TabIndex = 5;
            this.EBGridZ.Text = "0";
            // 
            // EBGridY
            // 
            this.EBGridY.Location = new Point(68, 47);
            this.EBGridY.Name = "EBGridY";
            this.EBGridY.Size = new Size(46, 20);
            this.EBGridY.TabIndex = 4;
            this.EBGridY.Text = "0";
            // 
            // EBGridX
            // 
            this.EBGridX.Location = new Point(16, 47);
            this.EBGridX.Name = "EBGridX";
            this.EBGridX.Size = new Size(46, 20);
            this.EBGridX.TabIndex = 3;
            this.EBGridX.Text = "0";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(13, 31);
            this.label6.Name = "label6";
            this.label6.Size = new Size(56, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Grid X,Y,Z";
            // 
            // timer1
            // 
            this.timer1.Interval = 250;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // Tools
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.Pages);
            this.Name = "Tools";
            this.Size = new Size(244, 482);
            this.Pages.ResumeLayout(false);
            this.PGTrans.ResumeLayout(false);
            this.PGTrans.PerformLayout();
            this.RGAxis.ResumeLayout(false);
            this.RGAxis.PerformLayout();
            this.PDoor.ResumeLayout(false);
            this.GridNCamera.ResumeLayout(false);
            this.GridNCamera.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Container created in InitializeComponent; it holds timer1 and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private TabControl Pages;
        private TabPage PGTrans;
        private TabPage PDoor;
        private Button BNScale;
        private Button BNFlip;
        private Button BNRotate;
        private Button BNTranslate;
        private CheckBox CBScaleXYZ;
        private CheckBox CBScaleTX;
        private TextBox EBSfactor;
        private Label label5;
        /// <summary>
        /// Shared by Rotate, which reads it, and Prep, which reads and rewrites it.
        /// </summary>
        private TextBox EBAngle;
        private Label label4;
        private Button BNCalcAngle;
        private TextBox EBDZ;
        private Label label3;
        private TextBox EBDY;
        private Label label2;
        private TextBox EBDX;
        private Label label1;
        private GroupBox RGAxis;
        private RadioButton RBGrid;
        private RadioButton RBZAxis;
        private RadioButton RBYAxis;
        private RadioButton RBXAxis;
        private TabPage GridNCamera;
        private Button BNStraighten;
        private Button BNDoor;
        private Button Button2;
        private Button Button1;
        private Button BNSetGrid;
        private TextBox EBP3DYAW;
        private TextBox EBP3DPCH;
        private Label label9;
        private TextBox EBCamROL;
        private TextBox EBCamYAW;
        private TextBox EBCamPCH;
        private Label label10;
        private TextBox EBGridROL;
        private TextBox EBGridYAW;
        private TextBox EBGridPCH;
        private Label label11;
        private TextBox EBP3DZ;
        private TextBox EBP3DY;
        private TextBox EBP3DX;
        private Label label8;
        private TextBox EBCamZ;
        private TextBox EBCamY;
        private TextBox EBCamX;
        private Label label7;
        private TextBox EBGridZ;
        private TextBox EBGridY;
        private TextBox EBGridX;
        private Label label6;
        /// <summary>
        /// Enabled only while the grid/camera page is selected; each tick runs timer1_Tick.
        /// </summary>
        private Timer timer1;
        /// <summary>
        /// Unchecked by default, so the timer ticks but leaves the boxes alone until this is
        /// checked.
        /// </summary>
        private CheckBox CBLiveUpdate;
    }
}
