/*
 * A dialog that builds one link-entity element from a relationship of ls_entity. The caller sets
 * ls_entity, crm_a and spacer, and optionally ls_link, before showing it. Load fills the
 * relationship list and tries to restore a given link. Choosing a relationship refills the
 * attribute list from the linked entity. OK writes the fragment to ls_link and moves ls_entity to
 * the linked entity.
 */
using System;
using System.Collections;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using SharedObjects;

namespace DalroRo
{
	/// <summary>
	/// Picks a relationship of ls_entity, the linked entity's attributes (or all-attributes), the
	/// link-type and an alias. OK sets ls_entity to the linked entity and ls_link to the
	/// link-entity fragment, indented with spacer; a given ls_link is the starting point.
	/// </summary>
	public class LinkForm : System.Windows.Forms.Form
	{
		public ArrayList entitylist = new ArrayList();
		public ArrayList elist = new ArrayList();
		public string ls_entity = "";
		public crm_access crm_a;
		public string spacer = "";
		public string ls_link = "";
		/// <summary>
		/// Parallel to cb_relation's items: index i of one is index i of the other, which holds
		/// because that combo is not sorted.
		/// </summary>
		private ArrayList relations = new ArrayList();
		private string cr = "\r\n";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cb_relation;
		private System.Windows.Forms.CheckBox cbx_all;
		private System.Windows.Forms.CheckedListBox clb_attributes;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cb_linktype;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tb_alias;
		private System.Windows.Forms.Button bt_ok;
		private System.Windows.Forms.Button bt_cancel;

		public LinkForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cb_relation = new System.Windows.Forms.ComboBox();
			this.cbx_all = new System.Windows.Forms.CheckBox();
			this.clb_attributes = new System.Windows.Forms.CheckedListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cb_linktype = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tb_alias = new System.Windows.Forms.TextBox();
			this.bt_ok = new System.Windows.Forms.Button();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.Text = "Relationship:";
			// 
			// cb_relation
			// 
			this.cb_relation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_relation.Location = new System.Drawing.Point(96, 12);
			this.cb_relation.Name = "cb_relation";
			this.cb_relation.Size = new System.Drawing.Size(300, 21);
			this.cb_relation.TabIndex = 0;
			this.cb_relation.SelectedIndexChanged += new System.EventHandler(this.cb_relation_SelectedIndexChanged);
			// 
			// cbx_all
			// 
			this.cbx_all.Location = new System.Drawing.Point(96, 40);
			this.cbx_all.Name = "cbx_all";
			this.cbx_all.Size = new System.Drawing.Size(200, 17);
			this.cbx_all.TabIndex = 1;
			this.cbx_all.Text = "all-attributes";
			// 
			// clb_attributes
			// 
			this.clb_attributes.CheckOnClick = true;
			this.clb_attributes.Location = new System.Drawing.Point(96, 62);
			this.clb_attributes.Name = "clb_attributes";
			this.clb_attributes.Size = new System.Drawing.Size(300, 184);
			this.clb_attributes.Sorted = true;
			this.clb_attributes.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 257);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.Text = "Link-Type:";
			// 
			// cb_linktype
			// 
			this.cb_linktype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_linktype.Items.AddRange(new object[] { "inner", "outer" });
			this.cb_linktype.Location = new System.Drawing.Point(96, 254);
			this.cb_linktype.Name = "cb_linktype";
			this.cb_linktype.Size = new System.Drawing.Size(100, 21);
			this.cb_linktype.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(210, 257);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 16);
			this.label3.Text = "Alias:";
			// 
			// tb_alias
			// 
			this.tb_alias.Location = new System.Drawing.Point(256, 254);
			this.tb_alias.Name = "tb_alias";
			this.tb_alias.Size = new System.Drawing.Size(140, 20);
			this.tb_alias.TabIndex = 4;
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(216, 286);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(85, 23);
			this.bt_ok.TabIndex = 5;
			this.bt_ok.Text = "OK";
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// bt_cancel
			// 
			this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_cancel.Location = new System.Drawing.Point(311, 286);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(85, 23);
			this.bt_cancel.TabIndex = 6;
			this.bt_cancel.Text = "Cancel";
			// 
			// LinkForm
			// 
			this.CancelButton = this.bt_cancel;
			this.ClientSize = new System.Drawing.Size(410, 320);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cb_relation);
			this.Controls.Add(this.cbx_all);
			this.Controls.Add(this.clb_attributes);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cb_linktype);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tb_alias);
			this.Controls.Add(this.bt_ok);
			this.Controls.Add(this.bt_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "LinkForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Link-Element";
			this.Load += new System.EventHandler(this.LinkForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		// A "TO" relationship is one where another entity refers to ls_entity, a "FROM" one is a
		// lookup of ls_entity itself; from is the linked entity's attribute, to is ls_entity's.
		private string f_linked(relation r) { return r.Type == "TO" ? r.ReferencingEntity : r.ReferencedEntity; }
		/// <summary>
		/// For a TO relationship where B.x refers to A.y (A being ls_entity), the link is B with
		/// from x and to y. For a FROM relationship where A.x refers to B.y, the link is B with
		/// from y and to x.
		/// </summary>
		private string f_from(relation r) { return r.Type == "TO" ? r.ReferencingAttribute : r.ReferencedAttribute; }
		private string f_to(relation r) { return r.Type == "TO" ? r.ReferencedAttribute : r.ReferencingAttribute; }

		private void LinkForm_Load(object sender, System.EventArgs e)
		{
			this.relations = this.crm_a.ListRelationShips(this.ls_entity, true);
			foreach (relation r in this.relations)
			{
				this.cb_relation.Items.Add(f_linked(r) + " (" + r.Name + ", " + r.Type + ")");
			}
			this.cb_linktype.SelectedIndex = 0;
			// Setting SelectedIndex raises SelectedIndexChanged, which fills the attribute list.
			// That must happen before the attribute checks below can find their items.
			if (this.ls_link != null && this.ls_link.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(this.ls_link);
				XmlElement link = doc.DocumentElement;
				for (int i = 0; i < this.relations.Count; i++)
				{
					relation r = (relation)this.relations[i];
					// The first relationship matching name, from and to wins. If none matches,
					// nothing is selected and the attribute list stays empty.
					if (f_linked(r) == link.GetAttribute("name") && f_from(r) == link.GetAttribute("from") && f_to(r) == link.GetAttribute("to"))
					{
						this.cb_relation.SelectedIndex = i;
						break;
					}
				}
				if (link.GetAttribute("link-type") == "outer") this.cb_linktype.SelectedIndex = 1;
				this.tb_alias.Text = link.GetAttribute("alias");
				foreach (XmlNode n in link.ChildNodes)
				{
					if (n.Name == "all-attributes") this.cbx_all.Checked = true;
					if (n.Name == "attribute")
					{
						// Attributes that are not in the list, such as Lookup ones, are skipped.
						int k = this.clb_attributes.Items.IndexOf(((XmlElement)n).GetAttribute("name"));
						if (k >= 0) this.clb_attributes.SetItemChecked(k, true);
					}
				}
			}
		}

		private void cb_relation_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.clb_attributes.Items.Clear();
			relation r = (relation)this.relations[this.cb_relation.SelectedIndex];
			foreach (entityattributes a in this.crm_a.entityattributes(f_linked(r)))
			{
				// Lookup attributes are left out, and duplicate names are skipped.
				if (a.Type != "Lookup" && !this.clb_attributes.Items.Contains(a.Name)) this.clb_attributes.Items.Add(a.Name);
			}
		}

		private void bt_ok_Click(object sender, System.EventArgs e)
		{
			if (this.cb_relation.SelectedIndex < 0)
			{
				// The dialog stays open, so the user can still pick a relationship or cancel.
				MessageBox.Show("Please select a Relationship first!", "no-no!");
				return;
			}
			relation r = (relation)this.relations[this.cb_relation.SelectedIndex];
			// The element is indented by spacer and its children by twice spacer. For example, a
			// spacer of four spaces puts the children at eight.
			string link = this.spacer + "<link-entity name='" + f_linked(r) + "' from='" + f_from(r) + "' to='" + f_to(r) + "'";
			link = link + " link-type='" + this.cb_linktype.Text + "'";
			// The alias is escaped because it is free text; the names come from the relationship
			// data.
			if (this.tb_alias.Text.Length > 0) link = link + " alias='" + SecurityElement.Escape(this.tb_alias.Text) + "'";
			link = link + ">" + this.cr;
			if (this.cbx_all.Checked)
			{
				link = link + this.spacer + this.spacer + "<all-attributes/>" + this.cr;
			}
			else
			{
				foreach (object a in this.clb_attributes.CheckedItems)
				{
					link = link + this.spacer + this.spacer + "<attribute name='" + a.ToString() + "'/>" + this.cr;
				}
			}
			this.ls_link = link + this.spacer + "</link-entity>" + this.cr;
			// The caller sees the linked entity here, not the one it passed in.
			this.ls_entity = f_linked(r);
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
