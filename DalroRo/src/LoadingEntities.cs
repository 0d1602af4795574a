/*
 * A notice window with one centred label and no control box; it has no logic of its own, so the
 * code that shows it must also close it.
 */
using System;
using System.Windows.Forms;

namespace DalroRo
{
	/// <summary>
	/// Notice shown while the entities are loaded from the CRM server.
	/// </summary>
	public class LoadingEntities : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;

		public LoadingEntities()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Text = "Loading entities from the CRM server, please wait...";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// LoadingEntities
			// 
			this.ClientSize = new System.Drawing.Size(320, 60);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "LoadingEntities";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Loading";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
