using Valvilio.GUI;

namespace Valvilio.NED
{
	/// <summary>
	/// Image-to-MAT dialog. Only its size, icon and title are set here.
	/// </summary>
	public class ImportToMAT : BaseForm
	{
		private System.ComponentModel.IContainer components;

		public ImportToMAT()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportToMAT));
			this.SuspendLayout();
			// 
			// ImportToMAT
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(491, 397);
			this.Icon = Valvilio.Properties.Resources.valvilio;
			this.Name = "ImportToMAT";
			this.Text = "Import image to MAT";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
