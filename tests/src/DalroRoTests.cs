/*
 * Drives the DalroRo main window through its private fields and event handlers by reflection,
 * against a fresh copy of the sample organisation. Start opens the window inside H.Modal so the
 * Login dialog is filled in and confirmed while the window loads, and any other dialog is recorded
 * and closed. The small helpers reach dataSet1, whose table 0 holds the entities, table 1 the
 * links and table 2 the filters, and call handlers directly instead of clicking. The tests cover
 * sign-in, picking an entity, building fetches, the link and filter dialogs, running, saving,
 * loading, importing, the tree view and reloading the entity list.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class DalroRoTests
	{
		/// <summary>Starts the window and signs in through the Login dialog; messages shown go to msgs.</summary>
		static DalroRo.DalroRo Start(string server, ArrayList msgs)
		{
			H.NewOrg();
			DalroRo.DalroRo f = new DalroRo.DalroRo();
			H.Modal(delegate(Form d)
			{
				// Only server, user and domain are typed in; the password box is left as it is.
				if (d is DalroRo.Login)
				{
					H.C(d, "tb_server").Text = server;
					H.C(d, "tb_user").Text = "administrator";
					H.C(d, "tb_domain").Text = "CRM";
					H.Click(H.C(d, "bt_ok"));
				}
				else if (!(d is DalroRo.LoadingEntities) && !(d is DalroRo.DalroRo))
				{
					// Any other form, such as an error message box, is recorded as "title: text"
					// and closed so that Show can return.
					msgs.Add(d.Text + ": " + H.MessageText(d));
					d.Close();
				}
			}, delegate { f.Show(); });
			return f;
		}

		[Fact]
		public void SignsInAndLoadsEntities()
		{
			ArrayList msgs = new ArrayList();
			DalroRo.DalroRo f = Start("localhost", msgs);
			// The joined list is empty only if no dialog other than Login and the loading window
			// appeared.
			Assert.Equal("", string.Join("|", (string[])msgs.ToArray(typeof(string))));
			Assert.EndsWith(" - localhost", f.Text);
			DataTable t = ((DataSet)H.Get(f, "dataSet1")).Tables[0];
			// The first entity row has an empty logical name, a blank entry above the real ones;
			// Column1 holds the display name and Column2 the logical name.
			Assert.Equal("", t.Rows[0]["Column2"]);
			Assert.Contains(t.Select(), r => (string)r["Column1"] == "Account" && (string)r["Column2"] == "account");
			// Entries prefixed with "* " are listed while the show-all box is set.
			Assert.Contains(t.Select(), r => (string)r["Column1"] == "* activityparty");
			f.Close();
		}

		[Fact]
		public void SignInToUnknownServerShowsErrorAndCloses()
		{
			ArrayList msgs = new ArrayList();
			DalroRo.DalroRo f = Start("nohost", msgs);
			// An unknown server yields exactly one message, and afterwards the window is disposed
			// or hidden.
			Assert.Single(msgs);
			Assert.Contains("Error conntecting to CRM Server: ERROR:", (string)msgs[0]);
			Assert.True(f.IsDisposed || !f.Visible);
		}
	
		static DataSet Data(DalroRo.DalroRo f) { return (DataSet)H.Get(f, "dataSet1"); }
		static string View(DalroRo.DalroRo f, string name) { return ((XmlView.XmlView)H.Get(f, name)).Text.Replace("\r", ""); }
		static CheckedListBox Checks(DalroRo.DalroRo f) { return (CheckedListBox)H.Get(f, "checkedListBox1"); }
		/// <summary>
		/// Calls the private handler directly with a null sender and empty arguments, as a button
		/// click would.
		/// </summary>
		static void Click(DalroRo.DalroRo f, string handler) { H.Call(f, handler, null, EventArgs.Empty); }

		/// <summary>
		/// Uses the matching row index as the combo box index, which assumes the combo box lists
		/// table 0 row for row; with no match the selection stays unchanged.
		/// </summary>
		static void Select(DalroRo.DalroRo f, string entity)
		{
			DataTable t = Data(f).Tables[0];
			for (int i = 0; i < t.Rows.Count; i++)
			{
				if ((string)t.Rows[i]["Column2"] == entity) ((ComboBox)H.Get(f, "cbx_entity")).SelectedIndex = i;
			}
		}

		/// <summary>
		/// IndexOf gives -1 for an item not in the list, and SetItemChecked then throws.
		/// </summary>
		static void Check(DalroRo.DalroRo f, string item)
		{
			Checks(f).SetItemChecked(Checks(f).Items.IndexOf(item), true);
		}

		/// <summary>
		/// Writes a row straight into a dataset table, bypassing the link and filter dialogs;
		/// Column1 is the name and Column2 the XML fragment.
		/// </summary>
		static void AddRow(DalroRo.DalroRo f, int table, string c1, string c2)
		{
			DataRow r = Data(f).Tables[table].NewRow();
			r["Column1"] = c1;
			r["Column2"] = c2;
			Data(f).Tables[table].Rows.Add(r);
		}

		/// <summary>
		/// A link fragment indented and CRLF-terminated like the rows the program stores, so it can
		/// be dropped into table 1.
		/// </summary>
		const string ContactLink = "    <link-entity name='contact' from='accountid' to='accountid'>\r\n      <attribute name='fullname'/>\r\n    </link-entity>\r\n";

		[Fact]
		public void PickingAnEntityFillsTheAttributeList()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			Assert.Contains("name", Checks(f).Items.Cast<object>());
			// Some attributes appear with a " *" suffix, while primarycontactid is left out of the
			// list.
			Assert.Contains("new_code *", Checks(f).Items.Cast<object>());
			Assert.DoesNotContain("primarycontactid", Checks(f).Items.Cast<object>());
			Assert.Equal("accountid", H.Get(f, "PrimaryKey"));
			// cbx_add_other is disabled for account and enabled once quote is picked.
			Assert.False(((CheckBox)H.Get(f, "cbx_add_other")).Enabled);
			Select(f, "quote");
			Assert.True(((CheckBox)H.Get(f, "cbx_add_other")).Enabled);
			f.Close();
		}

		[Fact]
		public void GeneratesFetchWithLinksAndFilters()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			Check(f, "name");
			Check(f, "new_code *");
			AddRow(f, 1, "contact", ContactLink);
			AddRow(f, 2, "Vienna", "    <filter type='and'><condition attribute='address1_city' operator='eq' value='Vienna'/></filter>\r\n");
			((CheckBox)H.Get(f, "cbx_add_user")).Checked = true;
			Click(f, "bt_create_Click");
			string x = View(f, "_xmlView");
			// The primary key attribute is written before the checked attributes even though it
			// was not checked.
			Assert.True(x.IndexOf("<attribute name='accountid' />") < x.IndexOf("<attribute name='name' />"));
			// While cbx_nonvis is clear, the starred new_code is left out of the fetch.
			Assert.DoesNotContain("new_code", x);
			Assert.Contains("<link-entity name='contact' from='accountid' to='accountid'>", x);
			Assert.Contains("alias='systemuseridUSER'", x);
			// cbx_add_user adds a link aliased systemuseridUSER, placed before the filters.
			Assert.True(x.IndexOf("systemuseridUSER") < x.IndexOf("<filter type='and'>"));
			((CheckBox)H.Get(f, "cbx_nonvis")).Checked = true;
			((CheckBox)H.Get(f, "cbx_add_user")).Checked = false;
			Click(f, "bt_create_Click");
			x = View(f, "_xmlView");
			// With cbx_nonvis set the starred attribute is written, and with cbx_add_user cleared
			// the USER link is gone.
			Assert.Contains("<attribute name='new_code' />", x);
			Assert.DoesNotContain("USER", x);
			f.Close();
		}

		[Fact]
		public void AddsEditsAndDeletesALink()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			H.Modal(delegate(Form d)
			{
				ComboBox rel = (ComboBox)H.C(d, "cb_relation");
				// Picks the relation whose text starts with the contact relation name so the other
				// contact relations are not chosen.
				for (int i = 0; i < rel.Items.Count; i++) if (rel.Items[i].ToString().StartsWith("contact (account_contact_accountid")) rel.SelectedIndex = i;
				CheckedListBox a = (CheckedListBox)H.C(d, "clb_attributes");
				a.SetItemChecked(a.Items.IndexOf("fullname"), true);
				H.C(d, "tb_alias").Text = "pc";
				H.Click(H.C(d, "bt_ok"));
			}, delegate { Click(f, "bt_link_add_Click"); });
			DataTable links = Data(f).Tables[1];
			Assert.Equal("contact", links.Rows[0]["Column1"]);
			// The stored fragment carries the default inner link type and the alias, with the
			// attribute indented by eight spaces.
			Assert.Equal("    <link-entity name='contact' from='accountid' to='accountid' link-type='inner' alias='pc'>\r\n        <attribute name='fullname'/>\r\n    </link-entity>\r\n", links.Rows[0]["Column2"]);

			string alias = null;
			H.Modal(delegate(Form d)
			{
				alias = H.C(d, "tb_alias").Text;
				((ComboBox)H.C(d, "cb_linktype")).SelectedIndex = 1;
				H.Click(H.C(d, "bt_ok"));
			}, delegate { Click(f, "bt_link_edit_Click"); });
			// The edit dialog opens with the stored alias filled in.
			Assert.Equal("pc", alias);
			// Editing replaces the row instead of adding one; link-type index 1 gives outer and
			// the attribute stays.
			Assert.Single(links.Rows);
			Assert.Contains("link-type='outer' alias='pc'", (string)links.Rows[0]["Column2"]);
			Assert.Contains("<attribute name='fullname'/>", (string)links.Rows[0]["Column2"]);

			// Delete asks for confirmation; answering Yes removes the row.
			H.Modal(delegate(Form d) { H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "bt_link_delete_Click"); });
			Assert.Empty(links.Rows);
			f.Close();
		}

		[Fact]
		public void AddsEditsAndDeletesAFilter()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			H.Modal(delegate(Form d)
			{
				H.C(d, "tb_name").Text = "Vienna";
				((ComboBox)H.C(d, "cb_attribute")).SelectedItem = "address1_city";
				H.C(d, "tb_value").Text = "Vienna";
				// Each click of bt_add adds the current condition; the second uses the null
				// operator, which takes no value.
				H.Click(H.C(d, "bt_add"));
				((ComboBox)H.C(d, "cb_attribute")).SelectedItem = "telephone1";
				((ComboBox)H.C(d, "cb_operator")).SelectedItem = "null";
				H.Click(H.C(d, "bt_add"));
				H.Click(H.C(d, "bt_ok"));
			}, delegate { Click(f, "bt_filter_add_Click"); });
			DataTable filters = Data(f).Tables[2];
			Assert.Equal("Vienna", filters.Rows[0]["Column1"]);
			Assert.Equal("and", filters.Rows[0]["Column3"]);
			// Column3 keeps the filter type, and a null condition is written without a value
			// attribute.
			Assert.Equal("    <filter type='and'>\r\n      <condition attribute='address1_city' operator='eq' value='Vienna'/>\r\n      <condition attribute='telephone1' operator='null'/>\r\n    </filter>\r\n", filters.Rows[0]["Column2"]);

			int conditions = 0;
			H.Modal(delegate(Form d)
			{
				ListBox lb = (ListBox)H.C(d, "lb_conditions");
				conditions = lb.Items.Count;
				lb.SelectedIndex = 1;
				H.Click(H.C(d, "bt_remove"));
				((ComboBox)H.C(d, "cb_type")).SelectedItem = "or";
				H.Click(H.C(d, "bt_ok"));
			}, delegate { Click(f, "bt_filter_edit_Click"); });
			// The edit dialog lists both stored conditions; removing index 1 drops the telephone1
			// one before the type is switched to or.
			Assert.Equal(2, conditions);
			Assert.Single(filters.Rows);
			Assert.Contains("<filter type='or'>", (string)filters.Rows[0]["Column2"]);
			Assert.DoesNotContain("telephone1", (string)filters.Rows[0]["Column2"]);

			H.Modal(delegate(Form d) { H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "bt_filter_delete_Click"); });
			Assert.Empty(filters.Rows);
			f.Close();
		}

		[Fact]
		public void ExecutesTheFetchAndShowsTheResult()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			Check(f, "name");
			Click(f, "bt_create_Click");
			// button3_Click runs the fetch just built and shows the result on tab 1.
			Click(f, "button3_Click");
			string r = View(f, "_xmlViewResult");
			Assert.Contains("<name>Adventure Works</name>", r);
			Assert.Contains("<name>Contoso</name>", r);
			Assert.Equal(1, ((TabControl)H.Get(f, "tabControl1")).SelectedIndex);
			f.Close();
		}

		[Fact]
		public void SavesAndLoadsTheFetch()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			Check(f, "name");
			AddRow(f, 1, "contact", ContactLink);
			Click(f, "bt_create_Click");
			string dir = H.Dir();
			// Mono's file dialog falls back to XDG_DESKTOP_DIR when the folder it remembers is gone; a missing one opens a message box that hangs the test
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
			string file = Path.Combine(dir, "fetch.xml");
			H.Modal(delegate(Form d) { H.ChooseFile(d, file); }, delegate { Click(f, "bt_save_Click"); });
			Assert.Contains("<entity name='account'>", File.ReadAllText(file));
			// Switching to contact first means the load must restore the entity, checked attribute
			// and link from the file.
			Select(f, "contact");
			H.Modal(delegate(Form d) { H.ChooseFile(d, file); }, delegate { Click(f, "bt_load_Click"); });
			Assert.Equal("account", ((ComboBox)H.Get(f, "cbx_entity")).SelectedValue);
			Assert.Contains("name", Checks(f).CheckedItems.Cast<object>());
			Assert.Single(Data(f).Tables[1].Rows);
			// lb_file shows the path of the loaded file.
			Assert.Equal(file, ((Label)H.Get(f, "lb_file")).Text);
			f.Close();
		}

		[Fact]
		public void ImportsTypedFetchAndFormatsIt()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			XmlView.XmlView v = (XmlView.XmlView)H.Get(f, "_xmlView");
			v.Text = "<fetch mapping='logical'><entity name='account'><attribute name='accountid'/><attribute name='name'/>"
				+ "<link-entity name='contact' from='accountid' to='accountid'><attribute name='fullname'/></link-entity>"
				+ "<filter type='and'><condition attribute='address1_city' operator='eq' value='Vienna'/></filter></entity></fetch>";
			// button2_Click_1 imports the typed fetch: it selects the entity, checks attributes,
			// adds link and filter rows and reformats the text with three-space indents.
			Click(f, "button2_Click_1");
			Assert.Equal("account", ((ComboBox)H.Get(f, "cbx_entity")).SelectedValue);
			Assert.Contains("name", Checks(f).CheckedItems.Cast<object>());
			Assert.Equal("contact", Data(f).Tables[1].Rows[0]["Column1"]);
			// An imported filter is given a numbered name starting at 1.
			Assert.Equal("Importet FILTER 1", Data(f).Tables[2].Rows[0]["Column1"]);
			Assert.Contains("\n   <entity name='account'>", View(f, "_xmlView"));
			v.Text = "<fetch><entity name='contact'><all-attributes/></entity></fetch>";
			// button4_Click_1 only reformats the text.
			Click(f, "button4_Click_1");
			Assert.Equal("<fetch>\n   <entity name='contact'>\n      <all-attributes />\n   </entity>\n</fetch>", View(f, "_xmlView"));
			v.Text = "<fetch><entity name='account'>";
			ArrayList msgs = new ArrayList();
			H.Modal(delegate(Form d) { msgs.Add(d.Text); d.Close(); }, delegate { Click(f, "button2_Click_1"); Click(f, "button4_Click_1"); });
			// Across both clicks on the unclosed XML exactly one dialog appears, titled
			// "Sorry...", and the text stays as typed.
			Assert.Equal(new object[] { "Sorry..." }, msgs.ToArray());
			Assert.Equal("<fetch><entity name='account'>", View(f, "_xmlView"));
			f.Close();
		}

		[Fact]
		public void GeneratesTreeAndShowsNodeDetails()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			Select(f, "account");
			Check(f, "name");
			AddRow(f, 1, "contact", ContactLink);
			Click(f, "bt_create_Click");
			// button1_Click_1 builds the tree from the fetch; node 1 is the name attribute's
			// display name and node 2 the contact link with its attributes below.
			Click(f, "button1_Click_1");
			TreeView tree = (TreeView)H.Get(f, "treeView1");
			Assert.Equal("Account Name", tree.Nodes[1].Text);
			TreeNode link = tree.Nodes[2];
			Assert.Equal("Contact", link.Text);
			Assert.Equal("Full Name", link.Nodes[0].Text);
			tree.SelectedNode = link.Nodes[0];
			ArrayList msgs = new ArrayList();
			// Double-clicking a node shows a message naming the attribute's logical name.
			H.Modal(delegate(Form d) { msgs.Add(H.MessageText(d)); d.Close(); }, delegate { Click(f, "treeView1_DoubleClick"); });
			Assert.Contains("Name: fullname", (string)msgs[0]);
			// the mouse over a link that matched no attribute
			((XmlView.XmlView)H.Get(f, "_xmlView")).Text = "<fetch><entity name='account'><link-entity name='contact' from='x1' to='x1'/></entity></fetch>";
			Click(f, "button1_Click_1");
			// A link whose from and to match no attribute is labelled with the entity name and
			// "*!NULL!*".
			Assert.Equal("Contact *!NULL!*", tree.Nodes[0].Text);
			System.Drawing.Rectangle b = tree.Nodes[0].Bounds;
			// Moving the mouse over that node must not throw.
			H.Call(f, "treeView1_MouseMove", tree, new MouseEventArgs(MouseButtons.None, 0, b.X + 2, b.Y + 2, 0));
			// text that is not XML gives no tree
			((XmlView.XmlView)H.Get(f, "_xmlView")).Text = "<fetch><entity name='account'>";
			Click(f, "button1_Click_1");
			// The tree is cleared rather than kept from the previous build.
			Assert.Empty(tree.Nodes);
			f.Close();
		}

		[Fact]
		public void ReloadsEntitiesWithoutUnnamedOnes()
		{
			DalroRo.DalroRo f = Start("localhost", new ArrayList());
			CheckBox all = (CheckBox)H.Get(f, "cbx_show_all");
			all.Checked = false;
			// Any message box during the reload is answered Yes; other forms are left alone.
			H.Modal(delegate(Form d) { if (H.MessageText(d) != null) H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "cbx_show_all_Click"); });
			Assert.False((bool)H.Get(f, "ib_show_all"));
			DataTable t = Data(f).Tables[0];
			// With show-all off, no entity row starts with "*", while account is still listed.
			Assert.DoesNotContain(t.Select(), r => ((string)r["Column1"]).StartsWith("*"));
			Assert.Contains(t.Select(), r => (string)r["Column2"] == "account");

			// links and filters import without a question; an attribute the list does not show
			// stops the import when the user says so
			Select(f, "account");
			// Starred attributes are also dropped from the attribute list.
			Assert.DoesNotContain("new_code *", Checks(f).Items.Cast<object>());
			ArrayList msgs = new ArrayList();
			XmlView.XmlView v = (XmlView.XmlView)H.Get(f, "_xmlView");
			v.Text = "<fetch><entity name='account'><attribute name='name'/><link-entity name='contact' from='accountid' to='accountid'/>"
				+ "<filter type='and'><condition attribute='name' operator='not-null'/></filter></entity></fetch>";
			H.Modal(delegate(Form d) { msgs.Add(H.MessageText(d)); H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "button2_Click_1"); });
			// An import whose attributes are all listed raises no message and still adds one link
			// and one filter.
			Assert.Empty(msgs);
			Assert.Single(Data(f).Tables[1].Rows);
			Assert.Single(Data(f).Tables[2].Rows);
			v.Text = "<fetch><entity name='account'><attribute name='new_code'/>"
				+ "<link-entity name='contact' from='accountid' to='accountid'/></entity></fetch>";
			H.Modal(delegate(Form d) { msgs.Add(H.MessageText(d)); H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "button2_Click_1"); });
			// new_code is not listed, so the import asks about it; after Yes no link row is added,
			// the links after the attribute being skipped.
			Assert.StartsWith("Could not find the Attribute!", (string)msgs[0]);
			Assert.Empty(Data(f).Tables[1].Rows);

			// checking the box again brings them back
			all.Checked = true;
			H.Modal(delegate(Form d) { if (H.MessageText(d) != null) H.Answer(d, DialogResult.Yes); }, delegate { Click(f, "cbx_show_all_Click"); });
			Assert.True((bool)H.Get(f, "ib_show_all"));
			// The starred entities are back in table 0.
			Assert.Contains(Data(f).Tables[0].Select(), r => (string)r["Column1"] == "* activityparty");
			f.Close();
		}
	}
}
