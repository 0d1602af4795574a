/*
 * A dialog that edits one filter element for an entity. The caller sets entity and crm_a, and
 * optionally filter and filtername, before showing it. On load it fills the attribute list and
 * restores the type and conditions from the given filter. The list box holds raw condition XML
 * strings: Add appends one and Remove deletes one. OK joins them into an indented filter fragment
 * in filter, with filtername and type.
 */
using System;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using SharedObjects;

namespace DalroRo
{
	/// <summary>
	/// Builds a filter of conditions on the attributes of entity, joined with and/or. OK sets
	/// filter to the filter fragment, filtername and type; a given filter is the starting point.
	/// </summary>
	public class FilterForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Load reads entity and crm_a, so both must be set before the form is shown.
		/// </summary>
		public string entity = "";
		public crm_access crm_a;
		public string filtername = "";
		public string filter = "";
		public string type = "and";
		private string cr = "\r\n";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tb_name;
		private System.Windows.Forms.ComboBox cb_type;
		private System.Windows.Forms.ComboBox cb_attribute;
		private System.Windows.Forms.ComboBox cb_operator;
		private System.Windows.Forms.TextBox tb_value;
		private System.Windows.Forms.Button bt_add;
		private System.Windows.Forms.Button bt_remove;
		private System.Windows.Forms.ListBox lb_conditions;
		private System.Windows.Forms.Button bt_ok;
		private System.Windows.Forms.Button bt_cancel;

		public FilterForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.tb_name = new System.Windows.Forms.TextBox();
			this.cb_type = new System.Windows.Forms.ComboBox();
			this.cb_attribute = new System.Windows.Forms.ComboBox();
			this.cb_operator = new System.Windows.Forms.ComboBox();
			this.tb_value = new System.Windows.Forms.TextBox();
			this.bt_add = new System.Windows.Forms.Button();
			this.bt_remove = new System.Windows.Forms.Button();
			this.lb_conditions = new System.Windows.Forms.ListBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.Text = "Name:";
			// 
			// tb_name
			// 
			this.tb_name.Location = new System.Drawing.Point(76, 12);
			this.tb_name.Name = "tb_name";
			this.tb_name.Size = new System.Drawing.Size(250, 20);
			this.tb_name.TabIndex = 0;
			// 
			// cb_type
			// 
			this.cb_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_type.Items.AddRange(new object[] { "and", "or" });
			this.cb_type.Location = new System.Drawing.Point(336, 12);
			this.cb_type.Name = "cb_type";
			this.cb_type.Size = new System.Drawing.Size(60, 21);
			this.cb_type.TabIndex = 1;
			// 
			// cb_attribute
			// 
			this.cb_attribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_attribute.Location = new System.Drawing.Point(12, 44);
			this.cb_attribute.Name = "cb_attribute";
			this.cb_attribute.Size = new System.Drawing.Size(150, 21);
			this.cb_attribute.Sorted = true;
			this.cb_attribute.TabIndex = 2;
			// 
			// cb_operator
			// 
			this.cb_operator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_operator.Items.AddRange(new object[] { "eq", "ne", "like", "not-like", "gt", "lt", "null", "not-null", "eq-userid", "ne-userid" });
			this.cb_operator.Location = new System.Drawing.Point(168, 44);
			this.cb_operator.Name = "cb_operator";
			this.cb_operator.Size = new System.Drawing.Size(80, 21);
			this.cb_operator.TabIndex = 3;
			// 
			// tb_value
			// 
			this.tb_value.Location = new System.Drawing.Point(254, 44);
			this.tb_value.Name = "tb_value";
			this.tb_value.Size = new System.Drawing.Size(142, 20);
			this.tb_value.TabIndex = 4;
			// 
			// bt_add
			// 
			this.bt_add.Location = new System.Drawing.Point(12, 72);
			this.bt_add.Name = "bt_add";
			this.bt_add.Size = new System.Drawing.Size(75, 20);
			this.bt_add.TabIndex = 5;
			this.bt_add.Text = "Add";
			this.bt_add.Click += new System.EventHandler(this.bt_add_Click);
			// 
			// bt_remove
			// 
			this.bt_remove.Location = new System.Drawing.Point(12, 96);
			this.bt_remove.Name = "bt_remove";
			this.bt_remove.Size = new System.Drawing.Size(75, 20);
			this.bt_remove.TabIndex = 6;
			this.bt_remove.Text = "Remove";
			this.bt_remove.Click += new System.EventHandler(this.bt_remove_Click);
			// 
			// lb_conditions
			// 
			this.lb_conditions.HorizontalScrollbar = true;
			this.lb_conditions.Location = new System.Drawing.Point(96, 72);
			this.lb_conditions.Name = "lb_conditions";
			this.lb_conditions.Size = new System.Drawing.Size(300, 134);
			this.lb_conditions.TabIndex = 7;
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(216, 216);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(85, 23);
			this.bt_ok.TabIndex = 8;
			this.bt_ok.Text = "OK";
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(311, 216);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(85, 23);
			this.bt_cancel.TabIndex = 9;
			this.bt_cancel.Text = "Cancel";
			// 
			// FilterForm
			// 
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(410, 250);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tb_name);
			this.Controls.Add(this.cb_type);
			this.Controls.Add(this.cb_attribute);
			this.Controls.Add(this.cb_operator);
			this.Controls.Add(this.tb_value);
			this.Controls.Add(this.bt_add);
			this.Controls.Add(this.bt_remove);
			this.Controls.Add(this.lb_conditions);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FilterForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter";
			this.Load += new System.EventHandler(this.FilterForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void FilterForm_Load(object sender, System.EventArgs e)
		{
			// The same name can come back more than once, so duplicates are skipped.
			foreach (entityattributes a in this.crm_a.entityattributes(this.entity))
			{
				if (!this.cb_attribute.Items.Contains(a.Name)) this.cb_attribute.Items.Add(a.Name);
			}
			this.cb_operator.SelectedIndex = 0;
			this.cb_type.SelectedIndex = 0;
			this.tb_name.Text = this.filtername;
			if (this.filter != null && this.filter.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(this.filter);
				if (doc.DocumentElement.GetAttribute("type") == "or") this.cb_type.SelectedIndex = 1;
				// Only condition elements directly under the root are loaded; nested filters are
				// not shown.
				foreach (XmlNode n in doc.DocumentElement.SelectNodes("condition"))
				{
					// OuterXml is stored so each item is the exact text that OK writes back.
					this.lb_conditions.Items.Add(n.OuterXml);
				}
			}
		}

		private void bt_add_Click(object sender, System.EventArgs e)
		{
			if (this.cb_attribute.SelectedIndex < 0) return;
			string op = this.cb_operator.Text;
			string condition = "<condition attribute='" + this.cb_attribute.Text + "' operator='" + op + "'";
			// These operators compare with nothing or with the current user, so they take no value.
			if (op != "null" && op != "not-null" && op != "eq-userid" && op != "ne-userid")
			{
				// The value is escaped so quotes or & typed in the box keep the fragment valid
				// XML. For example, O'Neil becomes O&apos;Neil.
				condition = condition + " value='" + SecurityElement.Escape(this.tb_value.Text) + "'";
			}
			this.lb_conditions.Items.Add(condition + "/>");
		}

		private void bt_remove_Click(object sender, System.EventArgs e)
		{
			if (this.lb_conditions.SelectedIndex >= 0) this.lb_conditions.Items.RemoveAt(this.lb_conditions.SelectedIndex);
		}

		private void bt_ok_Click(object sender, System.EventArgs e)
		{
			this.filtername = this.tb_name.Text;
			this.type = this.cb_type.Text;
			// With no conditions the result is an empty filter, which the SQLite provider turns
			// into "1 = 1".
			string ls_filter = "    <filter type='" + this.type + "'>" + this.cr;
			foreach (object c in this.lb_conditions.Items)
			{
				ls_filter = ls_filter + "      " + c.ToString() + this.cr;
			}
			this.filter = ls_filter + "    </filter>" + this.cr;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
