/*
 * Collects the CRM server, user, password and domain into public fields when OK is pressed. Enter
 * triggers OK and Escape triggers Cancel. Cancel empties the server name, which the caller can
 * check whatever the dialog result.
 */
using System;
using System.Windows.Forms;

namespace DalroRo
{
	/// <summary>
	/// Asks for the CRM server and the credentials. OK keeps what was typed; Cancel leaves
	/// IstrServerName "", which closes the main window.
	/// </summary>
	public class Login : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts as "", so closing the window another way also leaves it empty unless OK ran
		/// earlier on this instance.
		/// </summary>
		public string IstrServerName = "";
		public string IstrUserName = "";
		public string IstrPassword = "";
		public string IstrDomain = "";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tb_server;
		private System.Windows.Forms.TextBox tb_user;
		private System.Windows.Forms.TextBox tb_password;
		private System.Windows.Forms.TextBox tb_domain;
		private System.Windows.Forms.Button bt_ok;
		private System.Windows.Forms.Button bt_cancel;

		public Login()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tb_server = new System.Windows.Forms.TextBox();
			this.tb_user = new System.Windows.Forms.TextBox();
			this.tb_password = new System.Windows.Forms.TextBox();
			this.tb_domain = new System.Windows.Forms.TextBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.Text = "CRM Server:";
			// 
			// tb_server
			// 
			this.tb_server.Location = new System.Drawing.Point(100, 12);
			this.tb_server.Name = "tb_server";
			this.tb_server.Size = new System.Drawing.Size(180, 20);
			this.tb_server.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.Text = "User:";
			// 
			// tb_user
			// 
			this.tb_user.Location = new System.Drawing.Point(100, 38);
			this.tb_user.Name = "tb_user";
			this.tb_user.Size = new System.Drawing.Size(180, 20);
			this.tb_user.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 67);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.Text = "Password:";
			// 
			// tb_password
			// 
			this.tb_password.Location = new System.Drawing.Point(100, 64);
			this.tb_password.Name = "tb_password";
			this.tb_password.PasswordChar = '*';
			this.tb_password.Size = new System.Drawing.Size(180, 20);
			this.tb_password.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 93);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.Text = "Domain:";
			// 
			// tb_domain
			// 
			this.tb_domain.Location = new System.Drawing.Point(100, 90);
			this.tb_domain.Name = "tb_domain";
			this.tb_domain.Size = new System.Drawing.Size(180, 20);
			this.tb_domain.TabIndex = 3;
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(100, 122);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(85, 23);
			this.bt_ok.TabIndex = 4;
			this.bt_ok.Text = "OK";
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(195, 122);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(85, 23);
			this.bt_cancel.TabIndex = 5;
			this.bt_cancel.Text = "Cancel";
			this.bt_cancel.Click += new System.EventHandler(this.bt_cancel_Click);
			// 
			// Login
			// 
			this.AcceptButton = this.bt_ok;
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(294, 157);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tb_server);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tb_user);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tb_password);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.tb_domain);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Login";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Login to CRM";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void bt_ok_Click(object sender, System.EventArgs e)
		{
			// Only the server name is trimmed; the other fields keep spaces exactly as typed.
			this.IstrServerName = this.tb_server.Text.Trim();
			this.IstrUserName = this.tb_user.Text;
			this.IstrPassword = this.tb_password.Text;
			this.IstrDomain = this.tb_domain.Text;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void bt_cancel_Click(object sender, System.EventArgs e)
		{
			// Escape reaches here through CancelButton, so both ways of cancelling clear the
			// server name.
			this.IstrServerName = "";
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
