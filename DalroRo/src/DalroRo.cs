/*
 * Builds fetch XML queries against a CRM server from a single form. After a login dialog,
 * DalroRo_Load creates crm_a and fills the entity combo. Choosing an entity fills the attribute
 * checklist and clears the link and filter tables. bt_create_Click assembles the fetch text from
 * the primary key, the checked attributes, the link and filter rows of dataSet1 and the USER and
 * OC options, and shows it in _xmlView. That view's text is what Execute sends to the server, what
 * Save and Load move to and from files, what import_fetch parses back into the controls and what
 * Generate Tree turns into a tree of display names. Handlers that query the server rely on crm_a,
 * which exists only after DalroRo_Load gets past the login and connection checks.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using SharedObjects;







namespace DalroRo
{
	/// <summary>
	/// Main window; every piece of query state lives in its fields, and the handlers below read and
	/// change them directly.
	/// </summary>
	public class DalroRo : System.Windows.Forms.Form
	{
		/// <summary>
		/// Filled by button1_Click_1 through f_add_to_tree; node Tags hold the entityattributes (or
		/// null) that the double-click and mouse-move handlers read.
		/// </summary>
		private System.Windows.Forms.TreeView treeView1;
		/// <summary>
		/// Created in DalroRo_Load after login; all server lookups go through it, and it is also
		/// handed to LinkForm and FilterForm.
		/// </summary>
		private crm_access crm_a;
		/// <summary>
		/// Bound to Tables[0]; Column1 is shown and Column2, the entity's logical name, is returned
		/// as SelectedValue.
		/// </summary>
		private System.Windows.Forms.ComboBox cbx_entity;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tp_fetch;
		private System.Windows.Forms.TabPage tp_result;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Button bt_filter_add;
		private System.Windows.Forms.Button bt_filter_edit;
		private System.Windows.Forms.Button bt_filter_delete;
		private System.Windows.Forms.Button bt_link_delete;
		private System.Windows.Forms.Button bt_link_edit;
		private System.Windows.Forms.Button bt_link_add;
		/// <summary>
		/// Replaced by the attribute list that f_add_2_tree loads, and handed to LinkForm.
		/// </summary>
		private ArrayList elist = new ArrayList();
		/// <summary>
		/// Entity objects from crm_a.entities(true), searched by Name for display names and the
		/// primary key.
		/// </summary>
		private ArrayList entitylist = new ArrayList();
		/// <summary>
		/// CR LF line break used between generated fetch lines.
		/// </summary>
		private string cr = char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10);
		/// <summary>
		/// One indent step; attribute lines get two, and LinkForm receives two as its spacer.
		/// </summary>
		private string tab = "  ";
		private System.Windows.Forms.GroupBox groupBox6;
		/// <summary>
		/// Sorted attribute names of the selected entity, refilled on each entity change.
		/// </summary>
		private System.Windows.Forms.CheckedListBox checkedListBox1;
		private System.Windows.Forms.Button bt_create;
		/// <summary>
		/// Set from the selected entity's primary key; "" until one is selected.
		/// </summary>
		private string PrimaryKey = "";
		/// <summary>
		/// Handlers reach the tables by index: Tables[0] entities, Tables[1] links, Tables[2]
		/// filters, in the order of the designer's AddRange.
		/// </summary>
		private System.Data.DataSet dataSet1;
		private System.Data.DataTable dataTable1;
		private System.Data.DataColumn dataColumn1;
		private System.Data.DataColumn dataColumn2;
		private System.Windows.Forms.CheckBox cbx_all;
		/// <summary>
		/// Bound to Tables[1]; SelectedValue is Column2, the link's XML fragment.
		/// </summary>
		private System.Windows.Forms.ListBox lb_link;
		private System.Data.DataTable dataTable2;
		private System.Data.DataColumn dataColumn3;
		private System.Data.DataColumn dataColumn4;
		/// <summary>
		/// Server name from the login dialog; also appended to the window title.
		/// </summary>
		private string Iservername = "";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button bt_save;
		private System.Windows.Forms.Button bt_load;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lb_file;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Holds the current fetch text, which execute, save, import and tree building all read.
		/// </summary>
		private XmlView.XmlView _xmlView;
		private System.Windows.Forms.Button button4;
		/// <summary>
		/// Shows the server's reply to the last executed fetch.
		/// </summary>
		private XmlView.XmlView _xmlViewResult;
		/// <summary>
		/// Bound to Tables[2]; Column1 holds the filter's label and Column2 its XML.
		/// </summary>
		private System.Windows.Forms.ListBox lb_filter;
		private System.Data.DataTable dataTable3;
		private System.Data.DataColumn dataColumn5;
		private System.Data.DataColumn dataColumn6;
		private System.Data.DataColumn dataColumn7;
		private System.Windows.Forms.CheckBox cbx_show_all;
		/// <summary>
		/// Mirrors cbx_show_all and controls whether entities and attributes without display names
		/// are listed.
		/// </summary>
		private bool ib_show_all = true;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Starts disabled in the designer; the entity selection handler enables it for quote,
		/// salesorder and invoice.
		/// </summary>
		private System.Windows.Forms.CheckBox cbx_add_other;
		private System.Windows.Forms.CheckBox cbx_add_user;
		/// <summary>
		/// Read by bt_create_Click to decide whether starred attributes are written.
		/// </summary>
		private System.Windows.Forms.CheckBox cbx_nonvis;
		/// <summary>
		/// Windows Forms needs a single-threaded apartment, notably for the file dialogs used
		/// below.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.EnableVisualStyles();
			Application.Run(new DalroRo());
		}

		/// <summary>
		/// Only builds the controls; the login and the server connection happen later in
		/// DalroRo_Load.
		/// </summary>
		public DalroRo()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DalroRo));
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.cbx_entity = new System.Windows.Forms.ComboBox();
			this.dataTable1 = new System.Data.DataTable();
			this.dataColumn1 = new System.Data.DataColumn();
			this.dataColumn2 = new System.Data.DataColumn();
			this.label3 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbx_show_all = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.button4 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.lb_file = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.bt_load = new System.Windows.Forms.Button();
			this.bt_save = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tp_fetch = new System.Windows.Forms.TabPage();
			this._xmlView = new XmlView.XmlView();
			this.tp_result = new System.Windows.Forms.TabPage();
			this._xmlViewResult = new XmlView.XmlView();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lb_filter = new System.Windows.Forms.ListBox();
			this.dataSet1 = new System.Data.DataSet();
			this.dataTable2 = new System.Data.DataTable();
			this.dataColumn3 = new System.Data.DataColumn();
			this.dataColumn4 = new System.Data.DataColumn();
			this.dataTable3 = new System.Data.DataTable();
			this.dataColumn5 = new System.Data.DataColumn();
			this.dataColumn6 = new System.Data.DataColumn();
			this.dataColumn7 = new System.Data.DataColumn();
			this.bt_filter_delete = new System.Windows.Forms.Button();
			this.bt_filter_edit = new System.Windows.Forms.Button();
			this.bt_filter_add = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.cbx_add_other = new System.Windows.Forms.CheckBox();
			this.cbx_add_user = new System.Windows.Forms.CheckBox();
			this.lb_link = new System.Windows.Forms.ListBox();
			this.bt_link_delete = new System.Windows.Forms.Button();
			this.bt_link_edit = new System.Windows.Forms.Button();
			this.bt_link_add = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.cbx_nonvis = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbx_all = new System.Windows.Forms.CheckBox();
			this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
			this.bt_create = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tp_fetch.SuspendLayout();
			this.tp_result.SuspendLayout();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable3)).BeginInit();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.FullRowSelect = true;
			this.treeView1.HideSelection = false;
			this.treeView1.Location = new System.Drawing.Point(660, 28);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(244, 532);
			this.treeView1.TabIndex = 14;
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
			this.treeView1.Click += new System.EventHandler(this.treeView1_Click);
			// 
			// cbx_entity
			// 
			this.cbx_entity.DataSource = this.dataTable1;
			this.cbx_entity.DisplayMember = "Column1";
			this.cbx_entity.Location = new System.Drawing.Point(80, 40);
			this.cbx_entity.Name = "cbx_entity";
			this.cbx_entity.Size = new System.Drawing.Size(280, 21);
			this.cbx_entity.TabIndex = 19;
			this.cbx_entity.ValueMember = "Column2";
			this.cbx_entity.SelectedIndexChanged += new System.EventHandler(this.cbx_entity_SelectedIndexChanged);
			// 
			// dataTable1
			// 
			this.dataTable1.Columns.AddRange(new System.Data.DataColumn[] {
																			  this.dataColumn1,
																			  this.dataColumn2});
			this.dataTable1.TableName = "Table1";
			// 
			// dataColumn1
			// 
			this.dataColumn1.ColumnName = "Column1";
			// 
			// dataColumn2
			// 
			this.dataColumn2.ColumnName = "Column2";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 43);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 16);
			this.label3.TabIndex = 20;
			this.label3.Text = "Entity:";
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.Location = new System.Drawing.Point(504, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 20);
			this.button1.TabIndex = 21;
			this.button1.Text = "Generate Tree >>>";
			this.button1.Click += new System.EventHandler(this.button1_Click_1);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cbx_show_all);
			this.groupBox1.Location = new System.Drawing.Point(12, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(364, 56);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Entity";
			// 
			// cbx_show_all
			// 
			this.cbx_show_all.AutoSize = true;
			this.cbx_show_all.Checked = true;
			this.cbx_show_all.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbx_show_all.Location = new System.Drawing.Point(68, 12);
			this.cbx_show_all.Name = "cbx_show_all";
			this.cbx_show_all.Size = new System.Drawing.Size(159, 17);
			this.cbx_show_all.TabIndex = 0;
			this.cbx_show_all.Text = "Show all entities and fields...";
			this.cbx_show_all.UseVisualStyleBackColor = true;
			this.cbx_show_all.Click += new System.EventHandler(this.cbx_show_all_Click);
			this.cbx_show_all.CheckedChanged += new System.EventHandler(this.cbx_show_all_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.button4);
			this.groupBox2.Controls.Add(this.button2);
			this.groupBox2.Controls.Add(this.lb_file);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.bt_load);
			this.groupBox2.Controls.Add(this.bt_save);
			this.groupBox2.Controls.Add(this.button3);
			this.groupBox2.Controls.Add(this.button1);
			this.groupBox2.Controls.Add(this.tabControl1);
			this.groupBox2.Location = new System.Drawing.Point(12, 292);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(632, 276);
			this.groupBox2.TabIndex = 23;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Fetch";
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(104, 16);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(80, 20);
			this.button4.TabIndex = 32;
			this.button4.Text = "Format Fetch";
			this.button4.Click += new System.EventHandler(this.button4_Click_1);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(300, 16);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 20);
			this.button2.TabIndex = 31;
			this.button2.Text = "Import Fetch";
			this.button2.Click += new System.EventHandler(this.button2_Click_1);
			// 
			// lb_file
			// 
			this.lb_file.Location = new System.Drawing.Point(240, 256);
			this.lb_file.Name = "lb_file";
			this.lb_file.Size = new System.Drawing.Size(376, 16);
			this.lb_file.TabIndex = 30;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(180, 256);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 29;
			this.label1.Text = "Filename:";
			// 
			// bt_load
			// 
			this.bt_load.Location = new System.Drawing.Point(12, 252);
			this.bt_load.Name = "bt_load";
			this.bt_load.Size = new System.Drawing.Size(75, 20);
			this.bt_load.TabIndex = 27;
			this.bt_load.Text = "Load Fetch";
			this.bt_load.Click += new System.EventHandler(this.bt_load_Click);
			// 
			// bt_save
			// 
			this.bt_save.Location = new System.Drawing.Point(96, 252);
			this.bt_save.Name = "bt_save";
			this.bt_save.Size = new System.Drawing.Size(75, 20);
			this.bt_save.TabIndex = 26;
			this.bt_save.Text = "Save Fetch";
			this.bt_save.Click += new System.EventHandler(this.bt_save_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(400, 16);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(84, 20);
			this.button3.TabIndex = 23;
			this.button3.Text = "Execute Fetch";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tp_fetch);
			this.tabControl1.Controls.Add(this.tp_result);
			this.tabControl1.Location = new System.Drawing.Point(12, 16);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(612, 232);
			this.tabControl1.TabIndex = 25;
			// 
			// tp_fetch
			// 
			this.tp_fetch.Controls.Add(this._xmlView);
			this.tp_fetch.Location = new System.Drawing.Point(4, 22);
			this.tp_fetch.Name = "tp_fetch";
			this.tp_fetch.Size = new System.Drawing.Size(604, 206);
			this.tp_fetch.TabIndex = 0;
			this.tp_fetch.Text = "Fetch";
			// 
			// _xmlView
			// 
			this._xmlView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._xmlView.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._xmlView.IndentCharacter = XmlView.XmlView.IndentFormatting.Space;
			this._xmlView.Indenting = 3;
			this._xmlView.Location = new System.Drawing.Point(0, 0);
			this._xmlView.Name = "_xmlView";
			this._xmlView.Size = new System.Drawing.Size(604, 206);
			this._xmlView.TabIndex = 33;
			this._xmlView.Text = "";
			this._xmlView.Xml = null;
			this._xmlView.XmlText = "";
			// 
			// tp_result
			// 
			this.tp_result.Controls.Add(this._xmlViewResult);
			this.tp_result.Location = new System.Drawing.Point(4, 22);
			this.tp_result.Name = "tp_result";
			this.tp_result.Size = new System.Drawing.Size(604, 206);
			this.tp_result.TabIndex = 1;
			this.tp_result.Text = "Result";
			// 
			// _xmlViewResult
			// 
			this._xmlViewResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this._xmlViewResult.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._xmlViewResult.IndentCharacter = XmlView.XmlView.IndentFormatting.Space;
			this._xmlViewResult.Indenting = 3;
			this._xmlViewResult.Location = new System.Drawing.Point(0, 0);
			this._xmlViewResult.Name = "_xmlViewResult";
			this._xmlViewResult.Size = new System.Drawing.Size(604, 206);
			this._xmlViewResult.TabIndex = 34;
			this._xmlViewResult.Text = "";
			this._xmlViewResult.Xml = null;
			this._xmlViewResult.XmlText = "";
			// 
			// groupBox3
			// 
			this.groupBox3.Location = new System.Drawing.Point(652, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(260, 560);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Generated Tree";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.lb_filter);
			this.groupBox4.Controls.Add(this.bt_filter_delete);
			this.groupBox4.Controls.Add(this.bt_filter_edit);
			this.groupBox4.Controls.Add(this.bt_filter_add);
			this.groupBox4.Location = new System.Drawing.Point(12, 72);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(364, 96);
			this.groupBox4.TabIndex = 25;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Filter";
			// 
			// lb_filter
			// 
			this.lb_filter.DataSource = this.dataTable3;
			this.lb_filter.DisplayMember = "Column1";
			this.lb_filter.FormattingEnabled = true;
			this.lb_filter.HorizontalScrollbar = true;
			this.lb_filter.Location = new System.Drawing.Point(96, 16);
			this.lb_filter.Name = "lb_filter";
			this.lb_filter.Size = new System.Drawing.Size(256, 69);
			this.lb_filter.TabIndex = 4;
			this.lb_filter.ValueMember = "Column2";
			// 
			// dataSet1
			// 
			this.dataSet1.DataSetName = "NewDataSet";
			this.dataSet1.Locale = new System.Globalization.CultureInfo("de-AT");
			this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
																		  this.dataTable1,
																		  this.dataTable2,
																		  this.dataTable3});
			// 
			// dataTable2
			// 
			this.dataTable2.Columns.AddRange(new System.Data.DataColumn[] {
																			  this.dataColumn3,
																			  this.dataColumn4});
			this.dataTable2.TableName = "tb_links";
			// 
			// dataColumn3
			// 
			this.dataColumn3.ColumnName = "Column1";
			// 
			// dataColumn4
			// 
			this.dataColumn4.ColumnName = "Column2";
			// 
			// dataTable3
			// 
			this.dataTable3.Columns.AddRange(new System.Data.DataColumn[] {
																			  this.dataColumn5,
																			  this.dataColumn6,
																			  this.dataColumn7});
			this.dataTable3.TableName = "tb_filter";
			// 
			// dataColumn5
			// 
			this.dataColumn5.ColumnName = "Column1";
			// 
			// dataColumn6
			// 
			this.dataColumn6.ColumnName = "Column2";
			// 
			// dataColumn7
			// 
			this.dataColumn7.ColumnName = "Column3";
			// 
			// bt_filter_delete
			// 
			this.bt_filter_delete.Location = new System.Drawing.Point(8, 64);
			this.bt_filter_delete.Name = "bt_filter_delete";
			this.bt_filter_delete.Size = new System.Drawing.Size(75, 20);
			this.bt_filter_delete.TabIndex = 3;
			this.bt_filter_delete.Text = "Delete";
			this.bt_filter_delete.Click += new System.EventHandler(this.bt_filter_delete_Click);
			// 
			// bt_filter_edit
			// 
			this.bt_filter_edit.Location = new System.Drawing.Point(8, 40);
			this.bt_filter_edit.Name = "bt_filter_edit";
			this.bt_filter_edit.Size = new System.Drawing.Size(75, 20);
			this.bt_filter_edit.TabIndex = 2;
			this.bt_filter_edit.Text = "Edit";
			this.bt_filter_edit.Click += new System.EventHandler(this.bt_filter_edit_Click);
			// 
			// bt_filter_add
			// 
			this.bt_filter_add.Location = new System.Drawing.Point(8, 16);
			this.bt_filter_add.Name = "bt_filter_add";
			this.bt_filter_add.Size = new System.Drawing.Size(75, 20);
			this.bt_filter_add.TabIndex = 1;
			this.bt_filter_add.Text = "Add";
			this.bt_filter_add.Click += new System.EventHandler(this.bt_filter_add_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.cbx_add_other);
			this.groupBox5.Controls.Add(this.cbx_add_user);
			this.groupBox5.Controls.Add(this.lb_link);
			this.groupBox5.Controls.Add(this.bt_link_delete);
			this.groupBox5.Controls.Add(this.bt_link_edit);
			this.groupBox5.Controls.Add(this.bt_link_add);
			this.groupBox5.Location = new System.Drawing.Point(12, 168);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(364, 120);
			this.groupBox5.TabIndex = 26;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Link-Elements";
			// 
			// cbx_add_other
			// 
			this.cbx_add_other.AutoSize = true;
			this.cbx_add_other.Enabled = false;
			this.cbx_add_other.Location = new System.Drawing.Point(204, 96);
			this.cbx_add_other.Name = "cbx_add_other";
			this.cbx_add_other.Size = new System.Drawing.Size(147, 17);
			this.cbx_add_other.TabIndex = 10;
			this.cbx_add_other.Text = "Add OTHER CONTACTS";
			this.cbx_add_other.UseVisualStyleBackColor = true;
			// 
			// cbx_add_user
			// 
			this.cbx_add_user.AutoSize = true;
			this.cbx_add_user.Location = new System.Drawing.Point(100, 96);
			this.cbx_add_user.Name = "cbx_add_user";
			this.cbx_add_user.Size = new System.Drawing.Size(78, 17);
			this.cbx_add_user.TabIndex = 9;
			this.cbx_add_user.Text = "Add USER";
			this.cbx_add_user.UseVisualStyleBackColor = true;
			// 
			// lb_link
			// 
			this.lb_link.DataSource = this.dataTable2;
			this.lb_link.DisplayMember = "Column1";
			this.lb_link.HorizontalScrollbar = true;
			this.lb_link.Location = new System.Drawing.Point(96, 20);
			this.lb_link.Name = "lb_link";
			this.lb_link.Size = new System.Drawing.Size(256, 69);
			this.lb_link.TabIndex = 8;
			this.lb_link.ValueMember = "Column2";
			// 
			// bt_link_delete
			// 
			this.bt_link_delete.Location = new System.Drawing.Point(12, 68);
			this.bt_link_delete.Name = "bt_link_delete";
			this.bt_link_delete.Size = new System.Drawing.Size(75, 20);
			this.bt_link_delete.TabIndex = 7;
			this.bt_link_delete.Text = "Delete";
			this.bt_link_delete.Click += new System.EventHandler(this.bt_link_delete_Click);
			// 
			// bt_link_edit
			// 
			this.bt_link_edit.Location = new System.Drawing.Point(12, 44);
			this.bt_link_edit.Name = "bt_link_edit";
			this.bt_link_edit.Size = new System.Drawing.Size(75, 20);
			this.bt_link_edit.TabIndex = 6;
			this.bt_link_edit.Text = "Edit";
			this.bt_link_edit.Click += new System.EventHandler(this.bt_link_edit_Click);
			// 
			// bt_link_add
			// 
			this.bt_link_add.Location = new System.Drawing.Point(12, 20);
			this.bt_link_add.Name = "bt_link_add";
			this.bt_link_add.Size = new System.Drawing.Size(75, 20);
			this.bt_link_add.TabIndex = 5;
			this.bt_link_add.Text = "Add";
			this.bt_link_add.Click += new System.EventHandler(this.bt_link_add_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.cbx_nonvis);
			this.groupBox6.Controls.Add(this.label2);
			this.groupBox6.Controls.Add(this.cbx_all);
			this.groupBox6.Controls.Add(this.checkedListBox1);
			this.groupBox6.Location = new System.Drawing.Point(388, 8);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(256, 256);
			this.groupBox6.TabIndex = 27;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Attributes";
			// 
			// cbx_nonvis
			// 
			this.cbx_nonvis.AutoSize = true;
			this.cbx_nonvis.Location = new System.Drawing.Point(120, 0);
			this.cbx_nonvis.Name = "cbx_nonvis";
			this.cbx_nonvis.Size = new System.Drawing.Size(125, 17);
			this.cbx_nonvis.TabIndex = 3;
			this.cbx_nonvis.Text = "also No Displayname";
			this.cbx_nonvis.UseVisualStyleBackColor = true;
			this.cbx_nonvis.CheckedChanged += new System.EventHandler(this.cbx_nonvis_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 236);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(175, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "* ... Attributes with no DisplayName!";
			// 
			// cbx_all
			// 
			this.cbx_all.Location = new System.Drawing.Point(72, 0);
			this.cbx_all.Name = "cbx_all";
			this.cbx_all.Size = new System.Drawing.Size(40, 16);
			this.cbx_all.TabIndex = 1;
			this.cbx_all.Text = "All";
			this.cbx_all.CheckedChanged += new System.EventHandler(this.cbx_all_CheckedChanged);
			// 
			// checkedListBox1
			// 
			this.checkedListBox1.CheckOnClick = true;
			this.checkedListBox1.Location = new System.Drawing.Point(8, 20);
			this.checkedListBox1.Name = "checkedListBox1";
			this.checkedListBox1.Size = new System.Drawing.Size(240, 214);
			this.checkedListBox1.Sorted = true;
			this.checkedListBox1.TabIndex = 0;
			// 
			// bt_create
			// 
			this.bt_create.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bt_create.Location = new System.Drawing.Point(388, 268);
			this.bt_create.Name = "bt_create";
			this.bt_create.Size = new System.Drawing.Size(256, 23);
			this.bt_create.TabIndex = 28;
			this.bt_create.Text = ">>> GENERATE FETCH <<<";
			this.bt_create.Click += new System.EventHandler(this.bt_create_Click);
			// 
			// DalroRo
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(924, 574);
			this.Controls.Add(this.bt_create);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbx_entity);
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox3);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DalroRo";
			this.Text = "WordMailMerge Fetch Generator (Beta)";
			this.Resize += new System.EventHandler(this.DalroRo_Resize);
			this.Load += new System.EventHandler(this.DalroRo_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tp_fetch.ResumeLayout(false);
			this.tp_result.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable3)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		

		/// <summary>
		/// Clears the tree and adds one root node per child of the fetch root, labelled with that
		/// entity's display name from entitylist, then passes each grandchild to f_add_2_tree with
		/// the entity name.
		/// </summary>
		private void bt_generatetree_Click(object sender, System.EventArgs e)
		{
			string ls_entity = "";
			string ls_entitydisplayname = "";
			int li_newnode = 0;
			this.treeView1.Nodes.Clear();
			System.Xml.XmlDocument ld_xtest = new System.Xml.XmlDocument();
			ld_xtest.Load(new System.IO.StringReader(this._xmlView.Text));  
			System.Xml.XmlElement _root = ld_xtest.DocumentElement;
			foreach (XmlNode _nodes in _root.ChildNodes) 
			{
				ls_entity = _nodes.Attributes.GetNamedItem("name").Value;
				foreach (entity a in this.entitylist) 
				{
					if (a.Name == ls_entity) 
					{
						ls_entitydisplayname = a.Displayname;
						break;
					}
				}
				TreeNode _entitynode = new TreeNode(ls_entitydisplayname);
				li_newnode = this.treeView1.Nodes.Add(_entitynode);
				foreach (XmlNode b in _nodes.ChildNodes) 
				{
					f_add_2_tree(b, _entitynode, li_newnode, ls_entity);
				}
			}
			this.treeView1.ExpandAll();
		}

		/// <summary>
		/// Recursive: an attribute element becomes a child node labelled with its display name, and
		/// a link-entity element becomes a child node whose own children are added under the linked
		/// entity's name.
		/// </summary>
		private void f_add_2_tree(XmlNode xmlnode, TreeNode parentreenode, int parentnode, string parententity)
		{
			string ls_attribute = "";
			string ls_entity = "";
			string ls_displayname = "";
			int li_newnode = 0;
			bool lb_notfound = false;
			bool lb_nofrom = false;
			// The shared elist is replaced on every call, so after a build it holds the attributes
			// of the last entity visited; bt_link_add_Click and bt_link_edit_Click pass it on to
			// LinkForm.
			this.elist = this.crm_a.entityattributes(parententity);
			if (xmlnode.Name == "attribute") 
			{
				ls_attribute = xmlnode.Attributes.GetNamedItem("name").Value;
				foreach (entityattributes c in this.elist) 
				{
					if (c.Name == ls_attribute) 
					{
						ls_displayname = c.DisplayName;
						break;
					}
				}
				TreeNode _attributenode = new TreeNode(ls_displayname);
				li_newnode = parentreenode.Nodes.Add(_attributenode);
			}
			if (xmlnode.Name == "link-entity") 
			{
				ls_entity = xmlnode.Attributes.GetNamedItem("name").Value;
				// GetNamedItem gives null for a missing attribute, so .Value throws and the catch
				// records the absence; the same pattern is used for "from".
				try 
				{
					ls_attribute = xmlnode.Attributes.GetNamedItem("to").Value;
				}
				catch 
				{
					lb_notfound = true;
					try 
					{
						ls_attribute = xmlnode.Attributes.GetNamedItem("from").Value;
					}
					catch
					{
						lb_nofrom = true;
					}

				}
				if (lb_nofrom && lb_notfound) 
				{
					ls_displayname = "UNBEKANNT!!!";
				}
				foreach (entityattributes _link1 in this.elist) 
				{
					if (_link1.Name == ls_attribute) 
					{
						ls_displayname = _link1.DisplayName;
						break;
					}
				}
				// Parent attributes are searched first; only a null display name triggers the
				// second search in the linked entity's own attributes.
				if (ls_displayname == null) 
				{
					this.elist = this.crm_a.entityattributes(ls_entity);
					foreach (entityattributes _link2 in this.elist) 
					{
						if (_link2.Name == ls_attribute) 
						{
							ls_displayname = _link2.DisplayName;
							break;
						}
					}
				}
				// Without a "to" attribute the node is labelled with the linked entity's display
				// name instead of an attribute name.
				if (lb_notfound) 
				{
					foreach (entity _link3 in this.entitylist) 
					{
						if (_link3.Name == ls_entity) 
						{
							ls_displayname = _link3.Displayname;
							break;
						}
					}
				}
				TreeNode _linknode = new TreeNode(ls_displayname);
				li_newnode = parentreenode.Nodes.Add(_linknode);
				foreach (XmlNode _childnode in xmlnode.ChildNodes) 
				{
					f_add_2_tree(_childnode, _linknode, li_newnode, ls_entity);
				}
			}
		}

		/// <summary>
		/// Refreshes entitylist from the server; the combo rows are not rebuilt here, so
		/// Load_Entities has to run before the combo shows the new list.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.entitylist = this.crm_a.entities(true);
			MessageBox.Show("READY");
		}

		/// <summary>
		/// Rebuilds Tables[0] from entitylist. An entity with a null display name is skipped unless
		/// lb_loadall is true, in which case it is shown as "* " plus its name, so "new_widget"
		/// appears as "* new_widget".
		/// </summary>
		private void Load_Entities(bool lb_loadall)
		{
			string ls_displayname = "";
			// The combo is bound to this table, so clearing it also drops the current selection.
			this.dataSet1.Tables[0].Rows.Clear();
			DataRow row = this.dataSet1.Tables[0].NewRow();
			// Row 0 is a blank entry, so index 0 means no entity chosen. The add handlers test
			// SelectedIndex < 1 for that reason, and the selection handler skips it because its
			// value is "".
			row["Column1"] = "";
			row["Column2"] = "";
			this.dataSet1.Tables[0].Rows.Add(row);
			foreach (entity current in this.entitylist) 
			{
				ls_displayname = current.Displayname;
				if (ls_displayname == null) 
				{
					if (!lb_loadall) 
					{
						continue;
					}
					ls_displayname = "* " + current.Name;
				}
				row = this.dataSet1.Tables[0].NewRow();
				row["Column1"] = ls_displayname;
				row["Column2"] = current.Name;
				this.dataSet1.Tables[0].Rows.Add(row);
			}
		}

		/// <summary>
		/// Runs in a fixed order: modal login, loading splash, connection check, entity load. Any
		/// early return leaves crm_a unset and closes the form.
		/// </summary>
		private void DalroRo_Load(object sender, System.EventArgs e)
		{
			// ShowDialog blocks until the login window closes, so its fields are filled when read
			// below.
			Login _login = new Login();
			_login.ShowDialog();
			this.Iservername = _login.IstrServerName;
			string IstrUserName = _login.IstrUserName;
			// A null user name is passed on as "".
			if (IstrUserName == null) { IstrUserName = ""; }
			string IstrPassword = _login.IstrPassword;
			string IstrDomain = _login.IstrDomain;

			LoadingEntities _loadingentities = new LoadingEntities();
			_loadingentities.Show();
			_loadingentities.Refresh();
			// An empty server name from the login dialog closes the main form before any CRM
			// access.
			if (this.Iservername.Length == 0) 
			{
				base.Close();
				return;
			}
			// The only place crm_a is created; the selection, link, filter, execute and tree
			// handlers all depend on it.
			this.crm_a = new crm_access(this.Iservername, IstrUserName, IstrPassword, IstrDomain);
			string text = this.crm_a.getuserid();
			// getuserid reports failure through an "ERROR:" prefix rather than an exception, and
			// the form closes on it.
			if (text.StartsWith("ERROR:")) 
			{
				_loadingentities.Close();
				MessageBox.Show("Error conntecting to CRM Server: " + text);
				base.Close();
				return;
			}
			this.Text = this.Text + " - " + this.Iservername;
			// entitylist must be filled before Load_Entities, which builds the combo rows from it.
			this.entitylist = this.crm_a.entities(true);
			this.Load_Entities(this.ib_show_all);
			_loadingentities.Close();
		}


		/// <summary>
		/// Generate Tree: parses the fetch text and lists the entity's children at the tree root.
		/// The entity element itself gets no node, because the -1 parentnode puts its children at
		/// the top level.
		/// </summary>
		private void button1_Click_1(object sender, System.EventArgs e)
		{
			string ls_entity = "";
			// With empty text the old tree is not cleared and stays as it was.
			if (this._xmlView.Text.Length > 0) 
			{
				this.treeView1.Nodes.Clear();
				System.Xml.XmlDocument ld_xtest = new System.Xml.XmlDocument();
				try
				{
					ld_xtest.Load(new System.IO.StringReader(this._xmlView.Text));
				}
				catch (System.Xml.XmlException)
				{
					// Text that is not XML gives no tree.
					return;
				}
				System.Xml.XmlElement _root = ld_xtest.DocumentElement;
				foreach (XmlNode _nodes in _root.ChildNodes) 
				{
					// Each child of the fetch root must carry a name attribute; its value is the
					// entity whose attribute list the recursion starts from.
					ls_entity = _nodes.Attributes.GetNamedItem("name").Value;
					TreeNode _entitynode = new TreeNode();
					this.f_add_to_tree(_nodes, _entitynode, -1, ls_entity, "");
				}
				this.treeView1.ExpandAll();
			}
		}

		/// <summary>
		/// Recursive: adds each child of masterxmlnode as a tree node. A parentnode of -1 puts the
		/// nodes at the tree root; any other value puts them under parentreenode. Tags are set to
		/// the entityattributes object found, with Description overwritten by the current alias.
		/// </summary>
		private void f_add_to_tree(XmlNode masterxmlnode, TreeNode parentreenode, int parentnode, string parententity, string alias)
		{
			//recursive: adds the XMl-Node to the parent
			string ls_attribute = "";
			string ls_from = "";
			string ls_entity = "";
			string ls_displayname = "";
			string tmp_alias = alias;
			int li_newnode = 0;
			bool blank_displayname = false;
			bool lb_nofrom = false;
			bool lb_found_anywhere = false;
			// attrs_current is fetched once per call for parententity and shared by all children
			// of this element.
			ArrayList attrs_current = new ArrayList();
			ArrayList attrs_linked = new ArrayList();
			attrs_current = this.crm_a.entityattributes(parententity);
			string ls_to;
			foreach (System.Xml.XmlNode _nodeschild in masterxmlnode.ChildNodes) 
			{
				// Per-child state is reset here so a value found for one child is never carried to
				// the next.
				ls_displayname = "";
				ls_to = "";
				ls_from = "";
				lb_nofrom = false;
				blank_displayname = false;
				tmp_alias = alias;
				lb_found_anywhere = false;
				// An all-attributes element expands into one node per attribute with a display
				// name; attributes without one are left out of the tree.
				if (_nodeschild.Name == "all-attributes") 
				{
					foreach (entityattributes b in attrs_current) 
					{
						ls_displayname = b.DisplayName;
						if (!(ls_displayname == null || ls_displayname == "")) 
						{
							TreeNode _attribute = new TreeNode();
							_attribute.Text = ls_displayname;
							b.Description = tmp_alias;
							_attribute.Tag = b;
							if (parentnode == -1) 
							{
								li_newnode = this.treeView1.Nodes.Add(_attribute);
							}
							else 
							{
								li_newnode = parentreenode.Nodes.Add(_attribute);
							}
						}
					}
				}
				// An attribute with no match in attrs_current still gets a node, but with empty
				// text and a null Tag.
				if (_nodeschild.Name == "attribute") 
				{
					ls_attribute = _nodeschild.Attributes.GetNamedItem("name").Value;
					TreeNode _attribute = new TreeNode();
					foreach (entityattributes b in attrs_current) 
					{
						if (b.Name == ls_attribute) 
						{
							ls_displayname = b.DisplayName;
							if (ls_displayname == null) 
							{
								ls_displayname = b.Name;
							}
							b.Description = tmp_alias;
							_attribute.Text = ls_displayname;
							_attribute.Tag = b;
							break;
						}
					}
					if (parentnode == -1) 
					{
						li_newnode = this.treeView1.Nodes.Add(_attribute);
					}
					else 
					{
						li_newnode = parentreenode.Nodes.Add(_attribute);
					}
				}
				// A link-entity is labelled through a chain of lookups: parent attributes, then
				// 1:n entity name, then linked attributes, then the entity name again, then the
				// USER override.
				if (_nodeschild.Name == "link-entity") 
				{
					ls_entity = _nodeschild.Attributes.GetNamedItem("name").Value;
					TreeNode _linkchild = new TreeNode();
					try 
					{
						// Without an alias attribute this throws before the reassignment, and
						// tmp_alias keeps the alias inherited from the caller.
						tmp_alias = _nodeschild.Attributes.GetNamedItem("alias").Value;
						// The "###" prefix marks a value taken from a link's alias attribute. It
						// is stored in each node tag's Description and passed down to child calls.
						tmp_alias = "###" + tmp_alias ;
					}
					catch 
					{
					}
					try 
					{
						ls_from = _nodeschild.Attributes.GetNamedItem("from").Value;
					}
					catch 
					{
						lb_nofrom = true;
					}		
					try 
					{
						ls_attribute = _nodeschild.Attributes.GetNamedItem("to").Value;
						ls_to = ls_attribute;
					}
					catch 
					{
						blank_displayname = true;
					}
					if (lb_nofrom && blank_displayname) ls_displayname = "UNBEKANNT!!!";
					// When from is present it takes over from to as the attribute name looked up
					// in the parent entity.
					if (!lb_nofrom) ls_attribute = ls_from;
					// A match marks the attribute with the parent entity and attribute names and
					// the alias, and becomes the node's Tag.
					foreach (entityattributes _attributes_of_parent in attrs_current) 
					{
						if (_attributes_of_parent.Name == ls_attribute) 
						{
							ls_displayname = _attributes_of_parent.DisplayName;
							_attributes_of_parent.ReferencingAttribute = parententity;
							_attributes_of_parent.ReferencedAttribute = ls_attribute;
							_attributes_of_parent.Description = tmp_alias;
							_linkchild.Tag = _attributes_of_parent;
							break;
						}
					}
					// doesn't recognize Displayname when name = from - 
					// getting the proper Displayname:
					if (ls_to == ls_from)  // for (1:n)-relations
					{
						foreach (entity current in this.entitylist) 
						{
							if (current.Name == ls_entity) 
							{
								ls_displayname = current.Displayname;
								break;
							}
						}
					}
					if (ls_displayname == null || ls_displayname == "" ) 
						// attribute='from' doesn't return Displayname in _links[] (1:1)
					{
						// Second lookup in the linked entity's own attributes. A match there with
						// an empty display name falls back to the entity display name below.
						attrs_linked = this.crm_a.entityattributes(ls_entity);
						foreach (entityattributes d in attrs_linked) 
						{
							if (d.Name == ls_attribute) 
							{
								ls_displayname = d.DisplayName;
								d.ReferencedAttribute = ls_attribute;
								d.Description = tmp_alias;
								_linkchild.Tag = d;
								if (ls_displayname == "" || ls_displayname == null) 
								{
									blank_displayname = true;
								}
								lb_found_anywhere = true;
								break;
							}
						}
					}
					// blank_displayname is set either by a missing "to" or by a linked-entity
					// match with no display name; both cases take the entity's display name.
					if (blank_displayname) 
					{
						foreach (entity current in this.entitylist) 
						{
							if (current.Name == ls_entity) 
							{
								ls_displayname = current.Displayname;
								break;
							}
						}
					}
					// 3rd case: 
					// attribute 'to' and 'from' are the same but Displayname = from
					if (lb_found_anywhere) 
					{
						foreach (entity current in this.entitylist) 
						{
							if (current.Name == ls_entity) 
							{
								if (current.Displayname != ls_displayname) 
									ls_displayname = ls_displayname + " (" + current.Displayname + ")";
								break;
							}
						}
					}
				
					// Matches aliases such as "###systemuseridUSER" built from the alias written
					// by bt_create_Click.
					if (tmp_alias.EndsWith("USER")) ls_displayname = "USER";
					_linkchild.Text = ls_displayname;
					// Markers make visible nodes whose tag is an entity, or which matched no
					// attribute at all.
					if (_linkchild.Tag != null && _linkchild.Tag.GetType() == typeof(entity)) 
					{
						_linkchild.Text = _linkchild.Text + " *!Entity!*";
					}
					if (_linkchild.Tag == null) 
					{
						_linkchild.Text = _linkchild.Text + " *!NULL!*";
					}
					if (parentnode == -1) 
					{
						li_newnode = this.treeView1.Nodes.Add(_linkchild);
					}
					else 
					{
						li_newnode = parentreenode.Nodes.Add(_linkchild);
					}
					// Recurses with the linked entity and this link's alias, so nested nodes are
					// resolved against the linked entity's attributes and carry the link's alias
					// in Description.
					this.f_add_to_tree(_nodeschild, _linkchild, li_newnode, ls_entity, tmp_alias);
				}
			}
		}

		/// <summary>
		/// Execute Fetch: sends the view text unchanged to crm_a.f_fetchxml_direct and shows the
		/// reply on the Result tab; empty text does nothing.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			if (this._xmlView.Text.Length > 0) 
			{
				string result = this.crm_a.f_fetchxml_direct(this._xmlView.Text);
				_xmlResultRefresh(result);
				// Index 1 is the Result tab.
				this.tabControl1.SelectedIndex = 1;
			}
		}

		private void treeView1_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Shows the selected node's Tag as text, treating it as an entity when it is one and as
		/// entityattributes otherwise.
		/// </summary>
		private void treeView1_DoubleClick(object sender, System.EventArgs e)
		{
			string ls_mystring = "";
			// SelectedNode can be null as well; that throws too and ends in the same empty catch.
			TreeNode tmpNode = this.treeView1.SelectedNode;
			try 
			{
				// A node with a null Tag throws here and the empty catch shows nothing.
				if (tmpNode.Tag.GetType() == typeof(entity)) 
				{
					entity myentity = (entity)tmpNode.Tag;
					ls_mystring = ls_mystring + "Displayname: " + myentity.Displayname + "\n\r";
					ls_mystring = ls_mystring + "Name: " + myentity.Name + "\n\r";
					ls_mystring = ls_mystring + "ObjectTypeCode: " + myentity.ObjectTypeCode + "\n\r";
					MessageBox.Show(ls_mystring,"Entity");
				} 
				else 
				{
					entityattributes attr = (entityattributes)tmpNode.Tag;
					ls_mystring = ls_mystring + "Displayname: " + attr.DisplayName + "\n\r";
					ls_mystring = ls_mystring + "Name: " + attr.Name + "\n\r";
					ls_mystring = ls_mystring + "ReferencedAttribute: " + attr.ReferencedAttribute + "\n\r";
					ls_mystring = ls_mystring + "ReferencingAttribute: " + attr.ReferencingAttribute + "\n\r";
					ls_mystring = ls_mystring + "Description: " + attr.Description + "\n\r";
					MessageBox.Show(ls_mystring,"EntityAttribute");
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Prefixes a_text with the Name from each ancestor's tag, joined by "_", up to the root.
		/// Example: "city" under "customerid" under "account" gives "account_customerid_city".
		/// </summary>
		void GetParentName(TreeNode a_TreeNode, ref object a_text) 
		{
			// Each step prepends one ancestor's name and recurses while that ancestor has a
			// parent, so the top-level ancestor's name is the last one added.
			if (a_TreeNode.Parent != null) 
			{
				// An ancestor with a null Tag throws here; the caller in treeView1_MouseMove
				// catches it.
				if (a_TreeNode.Parent.Tag.GetType() == typeof(entityattributes)) 
				{
					string tmp = (a_TreeNode.Parent.Tag as entityattributes).Name;
					a_text = tmp + "_" + a_text;
				} 
				else 
				{
					string tmp = (a_TreeNode.Parent.Tag as entity).Name;
					a_text = tmp + "_" + a_text;
				}
				if (a_TreeNode.Parent.Parent != null) 
				{
					GetParentName(a_TreeNode.Parent, ref a_text);
				}
			}
		}

		/// <summary>
		/// Builds the underscore-joined name path of the node under the mouse pointer from the
		/// nodes' Tags.
		/// </summary>
		private void treeView1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeNode a_TreeNode = this.treeView1.GetNodeAt(e.X, e.Y);
			// Nodes without a Tag, such as those marked *!NULL!*, are skipped.
			if (a_TreeNode != null && a_TreeNode.Tag != null) 
			{
				int index = a_TreeNode.Index;
				object a_text = new object();
				if (a_TreeNode.Tag.GetType() == typeof(entityattributes)) 
				{
					a_text = (a_TreeNode.Tag as entityattributes).Name;
				} 
				else 
				{
					a_text = (a_TreeNode.Tag as entity).Name;
				}
				try 
				{
					if (a_TreeNode.Parent != null) 
					{
						GetParentName(a_TreeNode, ref a_text);
					}
				}
				catch (Exception ex)
				{
				}
			}

		}

		private void DalroRo_Resize(object sender, System.EventArgs e)
		{
			// These offsets keep the tree panel pinned to the right edge and stretch the fetch
			// group with the window. They must change with any designer layout change.
			this.groupBox3.Left = this.Width - 280;
			this.treeView1.Left = this.Width - 270;
			this.groupBox3.Height = this.Height - 50;
			this.treeView1.Height = this.Height - 80;
			this.groupBox2.Height = this.Height - 334;
			this.tabControl1.Height = this.Height - 380;
			this.groupBox2.Width = this.Width - 300;
			this.tabControl1.Width = this.Width - 320;

			// The load and save buttons and the file label follow the bottom edge, 360 pixels
			// above the window height.
			this.bt_load.Top = this.Height - 360;
			this.bt_save.Top = this.bt_load.Top;
			this.label1.Top = this.bt_load.Top + 4;
			this.lb_file.Top = this.label1.Top;
			

		}

		/// <summary>
		/// Refills the attribute checklist for the newly selected entity and resets the state that
		/// depends on it.
		/// </summary>
		private void cbx_entity_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// When SelectedValue is null, for example while the bound table is being rebuilt,
			// ToString throws and the empty catch leaves everything unchanged.
			try 
			{
				// The blank first row yields "", so only the list clearing runs for it.
				string ls_entity = this.cbx_entity.SelectedValue.ToString();
				string ls_attributename = "";
				ArrayList attret_b = new ArrayList();
				this.checkedListBox1.Items.Clear();
				// clearing these to avoid mismatch:
				try 
				{
					// Link and filter rows were built for the previous entity, which is why they
					// are cleared on every selection change, including those made by import_fetch.
					this.dataSet1.Tables[1].Rows.Clear();
					this.dataSet1.Tables[2].Rows.Clear();
				}
				catch
				{}

				if (ls_entity.Length > 0) 
				{
					// Finding the PrimaryKey of the selsected entity:
					foreach (entity current in this.entitylist) 
					{
						if (current.Name == ls_entity) 
						{
							this.PrimaryKey = current.PrimaryKey;
							break;
						}
					}
					// The OC contact link is offered only for quote, salesorder and invoice.
					if (ls_entity.ToLower() == "quote" || ls_entity.ToLower() == "salesorder" || ls_entity.ToLower() == "invoice") 
					{
						this.cbx_add_other.Enabled = true;
                    } 
					else 
					{
						this.cbx_add_other.Enabled = false;
					}
					attret_b = this.crm_a.entityattributes(ls_entity);
					foreach (entityattributes current2 in attret_b) 
					{
						// Lookup attributes are left out of the checklist.
						if (current2.Type != "Lookup") 
						{
							ls_attributename = current2.Name;
							if (current2.DisplayName == "" || current2.DisplayName == null) 
							{
								// With show-all off, attributes without a display name are left
								// out entirely.
								if (!this.ib_show_all) 
								{
									continue;
								}
								// The " *" suffix marks attributes with no display name.
								// bt_create_Click and import_fetch strip exactly two characters to
								// undo it, so the suffix must stay a space plus one character.
								ls_attributename += " *";
							}
							this.checkedListBox1.Items.Add(ls_attributename);
						}
					}
					this.checkedListBox1.Refresh();
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Generate Fetch: concatenates the fetch in a fixed order: root, entity, primary key,
		/// checked attributes, link rows, USER link, OC link, filter rows, closing tags.
		/// </summary>
		private void bt_create_Click(object sender, System.EventArgs e)
		{
			string ls_treefetch = "";
			// For the blank first row this is "", which gives an entity element with an empty
			// name.
			string ls_entity = this.cbx_entity.SelectedValue.ToString();
			//formatting: <fetch ...><entity name="<entity>">
			ls_treefetch = ls_treefetch + "<fetch mapping='logical'>" + this.cr;
			ls_treefetch = ls_treefetch + this.tab + "<entity name='" + ls_entity + "'>" + this.cr;
			// The primary key attribute is always emitted first, whatever is checked. It stays ""
			// until an entity has been selected.
			ls_treefetch = ls_treefetch + this.tab + this.tab + 
				"<attribute name='" + this.PrimaryKey + "'/>" + this.cr; // pimarykey is necessary!
			// The checklist is sorted, so checked attributes are written in alphabetical order of
			// their list text.
			for (int i = 0; i < this.checkedListBox1.Items.Count; i++) 
			{
				if (this.checkedListBox1.GetItemChecked(i)) 
				{
					string attribute = this.checkedListBox1.Items[i].ToString();
					if(attribute.EndsWith("*"))
					{
						// Drops the two-character " *" marker, so "new_code *" becomes "new_code".
						// Starred attributes are written only when cbx_nonvis is checked.
						attribute = attribute.Substring(0,attribute.Length - 2);
						if (!this.cbx_nonvis.Checked)
						{
							continue;
						}
					}
					ls_treefetch = ls_treefetch + this.tab + this.tab + 
						"<attribute name='" + attribute + "'/>" + this.cr;
				}
			}
			for (int i = 0; i < this.lb_link.Items.Count ; i++) 
			{
				// Column2 of each link row holds a complete link-entity XML fragment, appended
				// verbatim in list order. The loop bound comes from lb_link, so it relies on the
				// list showing every row of Tables[1].
				ls_treefetch = ls_treefetch + this.dataSet1.Tables[1].Rows[i][1].ToString();
			}
			//formatting: add alias="USER":
			if(this.cbx_add_user.Checked) 
			{
				string ls_userlink = "";
				ls_userlink = this.tab + "<link-entity name='systemuser' to='" + this.PrimaryKey + "'";
				// The alias ends in "USER". f_add_to_tree relies on that suffix to label this
				// link's tree node "USER".
				ls_userlink = ls_userlink + " from='systemuserid' link-type='outer' alias='systemuseridUSER'>" + this.cr;
				ls_userlink = ls_userlink + this.tab + this.tab + "<all-attributes/>" + this.cr;
				ls_userlink = ls_userlink + (this.tab)+ "</link-entity>"+this.cr;
				ls_treefetch = ls_treefetch + ls_userlink;
			}
			//formatting: add alias="OC":
			if(this.cbx_add_other.Checked) 
			{
				// Same shape as the USER link, but joining contact on contactid under the alias
				// contactidOC.
				string ls_receiver = "";
				ls_receiver = this.tab + "<link-entity name='contact' to='" + this.PrimaryKey + "'";
				ls_receiver = ls_receiver + " from='contactid' link-type='outer' alias='contactidOC'>" + this.cr;
				ls_receiver = ls_receiver + this.tab + this.tab + "<all-attributes/>" + this.cr;
				ls_receiver = ls_receiver + (this.tab)+ "</link-entity>"+this.cr;
				ls_treefetch = ls_treefetch + ls_receiver;
			}
			//adding the filters:
			for (int i = 0; i < this.lb_filter.Items.Count ; i++) 
			{
				// Filter rows hold complete filter XML, appended after the links and the USER/OC
				// links, just before the closing entity tag.
				ls_treefetch = ls_treefetch + this.dataSet1.Tables[2].Rows[i][1].ToString();
			}

			ls_treefetch = ls_treefetch + (this.tab) + "</entity>" + this.cr;
			ls_treefetch = ls_treefetch + "</fetch>" + this.cr;
			// The result goes through _xmlRefresh so it is shown formatted; index 0 is the Fetch
			// tab.
			_xmlRefresh(ls_treefetch);
			this.tabControl1.SelectedIndex = 0;
		}

		/// <summary>
		/// Ticks or clears every checklist item; import_fetch also triggers this by setting
		/// cbx_all.Checked.
		/// </summary>
		private void cbx_all_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.cbx_all.Checked) 
			{
				for (int i = 0; i <this.checkedListBox1.Items.Count; i++) 
				{
					this.checkedListBox1.SetItemChecked(i,true);
				}
			} 
			else 
			{
				for (int i = 0; i <this.checkedListBox1.Items.Count; i++) 
				{
					this.checkedListBox1.SetItemChecked(i,false);
				}
			}
		}

		/// <summary>
		/// Index 0 is the blank entry, so anything below 1 means no entity is chosen.
		/// </summary>
		private void bt_link_add_Click(object sender, System.EventArgs e)
		{
			if (this.cbx_entity.SelectedIndex < 1) 
			{
				MessageBox.Show("Please select an Entity first!","no-no!");
				return;
			}
			LinkForm linkform = new LinkForm();
			linkform.entitylist = this.entitylist;
			// elist is whatever the last tree build left in it, or the empty list the field starts
			// with.
			linkform.elist = this.elist;
			linkform.ls_entity = this.cbx_entity.SelectedValue.ToString();
			linkform.crm_a = this.crm_a;
			linkform.spacer = this.tab + this.tab;
			// Only OK adds a row; Column1 gets LinkForm's ls_entity as the list label and Column2
			// its link XML.
			if (linkform.ShowDialog() == DialogResult.OK) 
			{
				DataRow row = this.dataSet1.Tables[1].NewRow();
				row["Column1"] = linkform.ls_entity;
				row["Column2"] = linkform.ls_link;
				this.dataSet1.Tables[1].Rows.Add(row);
			}
		}

		private void bt_link_delete_Click(object sender, System.EventArgs e)
		{
			// SelectedValue is Column2, the link's XML fragment, so the prompt shows the fragment.
			if (this.lb_link.SelectedIndex >= 0 && MessageBox.Show("Really delete Link " + this.lb_link.SelectedValue + "?",
				"Delete?",MessageBoxButtons.YesNo) == DialogResult.Yes) 
			{
					// The list index is used as the row index; this works because the list shows
					// the bound rows in table order.
					DataRow row = this.dataSet1.Tables[1].Rows[this.lb_link.SelectedIndex];
					this.dataSet1.Tables[1].Rows.Remove(row);
			}
		}

		/// <summary>
		/// Opens LinkForm prefilled with the selected link's XML and the combo's entity, not the
		/// entity of the link.
		/// </summary>
		private void bt_link_edit_Click(object sender, System.EventArgs e)
		{
			if (this.lb_link.SelectedIndex >= 0) 
			{
				LinkForm linkform = new LinkForm();
				linkform.entitylist = this.entitylist;
				linkform.elist = this.elist;
				linkform.ls_entity = this.cbx_entity.SelectedValue.ToString();
				linkform.crm_a = this.crm_a;
				linkform.spacer = this.tab + this.tab;
				linkform.ls_link = this.lb_link.SelectedValue.ToString();
				if (linkform.ShowDialog() == DialogResult.OK) 
				{
					// Editing removes the row and appends a new one, so the edited link moves to
					// the end of the list and of the generated fetch.
					DataRow row = this.dataSet1.Tables[1].Rows[this.lb_link.SelectedIndex];
					this.dataSet1.Tables[1].Rows.Remove(row);
					DataRow row2 = this.dataSet1.Tables[1].NewRow();
					row2["Column1"] = linkform.ls_entity;
					row2["Column2"] = linkform.ls_link;
					this.dataSet1.Tables[1].Rows.Add(row2);
				}
			}
		}


		/// <summary>
		/// Writes the view text verbatim, so a fetch that has not been generated or formatted is
		/// saved as typed.
		/// </summary>
		private void bt_save_Click(object sender, System.EventArgs e)
		{
			System.IO.Stream myStream ;
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

			// Offers the last loaded or saved file name; otherwise the dialog starts in c:\.
			if (this.lb_file.Text.Length > 0 ) 
			{
				saveFileDialog1.FileName = this.lb_file.Text;
			} 
			else 
			{
				saveFileDialog1.InitialDirectory = "c:\\" ;
			}
			saveFileDialog1.Filter = "All files (*.*)|*.*|XML files (*.xml)|*.xml" ;
			saveFileDialog1.FilterIndex = 2 ;
			saveFileDialog1.RestoreDirectory = true ;
			if(saveFileDialog1.ShowDialog() == DialogResult.OK) 
			{
				// OpenFile creates or overwrites the chosen file.
				if ((myStream = saveFileDialog1.OpenFile()) != null) 
				{
					lb_file.Text = saveFileDialog1.FileName;
					System.IO.StreamWriter sw = new System.IO.StreamWriter(myStream);
					sw.Write(this._xmlView.Text);
					sw.Close();
					myStream.Close();
				}
			}		
		}

		/// <summary>
		/// Reads the chosen file into the view and then rebuilds the controls from it through
		/// import_fetch.
		/// </summary>
		private void bt_load_Click(object sender, System.EventArgs e)
		{
			System.IO.Stream myStream ;
			System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			openFileDialog1.InitialDirectory = "c:\\" ;
			openFileDialog1.Filter = "All files (*.*)|*.*|XML files (*.xml)|*.xml" ;
			openFileDialog1.FilterIndex = 2 ;
			openFileDialog1.RestoreDirectory = true ;

			if(openFileDialog1.ShowDialog() == DialogResult.OK) 
			{
				if ((myStream = openFileDialog1.OpenFile()) != null) 
				{
					lb_file.Text = openFileDialog1.FileName;
					System.IO.StreamReader sr = new System.IO.StreamReader(myStream);
					_xmlRefresh(sr.ReadToEnd());
					sr.Close();
					myStream.Close();
					// Imports from the view's text after loading, so the selection, checks, links
					// and filters reflect the file.
					this.import_fetch(this._xmlView.Text);
				}
			}}

		/// <summary>
		/// Rebuilds the controls from fetch text: clears links and filters, selects the entity,
		/// checks the listed attributes and adds link and filter rows. Any exception ends the
		/// import with one error message.
		/// </summary>
		private void import_fetch(string fetch) 
		{
			string  ls_entity = "";
			string  ls_attribute = "";
			string  ls_type = "";
			this.dataSet1.Tables[1].Rows.Clear();
			this.dataSet1.Tables[2].Rows.Clear();
			try 
			{
				System.Xml.XmlDocument ld_xtest = new System.Xml.XmlDocument();
				ld_xtest.Load(new System.IO.StringReader(fetch));
				System.Xml.XmlElement _root = ld_xtest.DocumentElement;
				// Only the first child of the fetch root is read as the main entity.
				XmlNode _nodes = _root.ChildNodes[0];
				try
				{
					// Without a name attribute ls_entity stays "", which matches the blank row 0,
					// so index 0 is selected.
					ls_entity = _nodes.Attributes.GetNamedItem("name").Value;
				}
				catch
				{
				}
				for (int j = 0 ; j < this.cbx_entity.Items.Count ; j++)
				{
					// This assumes combo item j and row j of Tables[0] are the same entry, which
					// holds because the combo is bound to that table. If no row matches, the
					// current selection is kept.
					if (this.dataSet1.Tables[0].Rows[j][1].ToString() == ls_entity) 
					{
						// Setting SelectedIndex raises cbx_entity_SelectedIndexChanged, which
						// clears the link and filter tables and refills checkedListBox1. So the
						// entity must be selected before any attribute is checked or any link or
						// filter row is added here, or those would be wiped. If the index does not
						// change, the event does not fire and the current list stays.
						this.cbx_entity.SelectedIndex = j;
						break;
					}
				}
					// Runs after the selection change, so the attributes are matched against the
					// checklist just refilled for the imported entity.
					foreach (XmlNode attribnode in _nodes.ChildNodes) 
					{
						bool found = false;
						if (attribnode.Name == "all-attributes") 
						{
							// Checking cbx_all fires cbx_all_CheckedChanged, which ticks every
							// list item.
							this.cbx_all.Checked = true;
						}
						if (attribnode.Name == "attribute") 
						{
							ls_attribute = attribnode.Attributes.GetNamedItem("name").Value;
							for (int k = 0 ; k < this.checkedListBox1.Items.Count ; k++)
							{
								// remove the '*'!!!
								string li_works_as = this.checkedListBox1.Items[k].ToString();
								if(li_works_as.EndsWith("*"))
								{
									li_works_as = li_works_as.Substring(0,li_works_as.Length - 2);
								}
								// "new_code *" is compared as "new_code", so starred attributes
								// can be found and checked.
								if (li_works_as == ls_attribute)
								{
									found = true;
									this.checkedListBox1.SetItemChecked(k,true);
									break;
								}
							}
						}
						if (!found && !this.ib_show_all && attribnode.Name == "attribute") 
						{
							string x = "Could not find the Attribute! As I see 'Show all entities and fields...' is not checked.";
							x = x + "Should I stop now so you can try the Import again after checking 'Show all...'";
							// Answering Yes returns at once, keeping the links, filters and checks
							// set so far.
							if (MessageBox.Show(x,	"Import",MessageBoxButtons.YesNo) == DialogResult.Yes) 
							{
								return;
							}
						}
						if (attribnode.Name == "link-entity") 
						{
							// ls_entity is reused here; the link's entity name becomes the list
							// label, and its full XML is stored unchanged as the link row.
							ls_entity = attribnode.Attributes.GetNamedItem("name").Value;
							DataRow _import_data = this.dataSet1.Tables[1].NewRow();
							_import_data["Column1"] = ls_entity;
							_import_data["Column2"] = attribnode.OuterXml;
							this.dataSet1.Tables[1].Rows.Add(_import_data);
						}
						if (attribnode.Name == "filter") 
						{
							// we only have one type of filter!
							ls_type = attribnode.Attributes.GetNamedItem("type").Value;
							DataRow _import_data = this.dataSet1.Tables[2].NewRow();
							// Every imported filter gets this same label; Column3 (type) is left
							// empty.
							_import_data["Column1"] = "Importet FILTER 1";
							_import_data["Column2"] = attribnode.OuterXml;
							this.dataSet1.Tables[2].Rows.Add(_import_data);
						}		
					}
			}
			catch 
			{
				MessageBox.Show("An error occured during the import...","Sorry...");
			}

		}

		private void button2_Click_1(object sender, System.EventArgs e)
		{
			// Imports first, then reloads the same text to reformat the view.
			this.import_fetch(this._xmlView.Text);
			_xmlRefresh(this._xmlView.Text);
		}

		/// <summary>
		/// Reloads the fetch view from a string, which formats it when the text parses.
		/// </summary>
		private void _xmlRefresh(String s) 
		{
			// With an empty string the view is not reloaded and keeps its previous content.
			if (s.Length>0) 
			{
				// The text is encoded with Encoding.Default before XmlView.LoadXml reads it as a
				// stream.
				System.IO.MemoryStream _stream = new System.IO.MemoryStream(System.Text.Encoding.Default.GetBytes(s));
				try
				{
					this._xmlView.LoadXml(_stream);
				}
				catch (System.Xml.XmlException)
				{
					// Text that is not XML stays in the view as typed.
				}
			}
		}

		/// <summary>
		/// Same loading as _xmlRefresh for the result view; an empty reply leaves the previous
		/// result shown.
		/// </summary>
		private void _xmlResultRefresh(String s) 
		{
			if (s.Length>0) 
			{
				System.IO.MemoryStream _stream = new System.IO.MemoryStream(System.Text.Encoding.Default.GetBytes(s));
				this._xmlViewResult.LoadXml(_stream);
			}
		}

		/// <summary>
		/// Format Fetch: reloading the current text into the view shows it formatted.
		/// </summary>
		private void button4_Click_1(object sender, System.EventArgs e)
		{
			_xmlRefresh(this._xmlView.Text);
		}

		/// <summary>
		/// Same no-entity guard as for links; FilterForm returns the label, the filter XML and the
		/// type that fill the three columns.
		/// </summary>
		private void bt_filter_add_Click(object sender, System.EventArgs e)
		{
			if (this.cbx_entity.SelectedIndex < 1) 
			{
				MessageBox.Show("Please select an Entity first!","no-no!");
				return;
			}
			FilterForm filterform = new FilterForm();
			filterform.entity = this.cbx_entity.SelectedValue.ToString();
			filterform.crm_a = this.crm_a;
			if (filterform.ShowDialog() == DialogResult.OK) 
			{
				DataRow row = this.dataSet1.Tables[2].NewRow();
				row["Column1"] = filterform.filtername;
				row["Column2"] = filterform.filter;
				row["Column3"] = filterform.type;
				this.dataSet1.Tables[2].Rows.Add(row);
			}
		}

		/// <summary>
		/// FilterForm is prefilled with the selected row's label and XML; the type is not passed in
		/// and comes back from the dialog.
		/// </summary>
		private void bt_filter_edit_Click(object sender, System.EventArgs e)
		{
			if (this.lb_filter.SelectedIndex >= 0) 
			{
				FilterForm filterform = new FilterForm();
				filterform.entity = this.cbx_entity.SelectedValue.ToString();
				filterform.crm_a = this.crm_a;
				filterform.filtername = this.dataSet1.Tables[2].Rows[this.lb_filter.SelectedIndex][0].ToString();
				filterform.filter = this.dataSet1.Tables[2].Rows[this.lb_filter.SelectedIndex][1].ToString();
				if (filterform.ShowDialog() == DialogResult.OK) 
				{
					// Same remove-and-append as links: the edited filter moves to the end of the
					// list.
					DataRow row = this.dataSet1.Tables[2].Rows[this.lb_filter.SelectedIndex];
					this.dataSet1.Tables[2].Rows.Remove(row);
					DataRow row2 = this.dataSet1.Tables[2].NewRow();
					row2["Column1"] = filterform.filtername;
					row2["Column2"] = filterform.filter;
					row2["Column3"] = filterform.type;
					this.dataSet1.Tables[2].Rows.Add(row2);
				}
			}
		}

		private void bt_filter_delete_Click(object sender, System.EventArgs e)
		{
			// SelectedValue is Column2, so the prompt shows the filter's XML.
			if (this.lb_filter.SelectedIndex >= 0 && MessageBox.Show("Really delete Link " + this.lb_filter.SelectedValue + "?",
				"Delete?",MessageBoxButtons.YesNo) == DialogResult.Yes) 
			{
				DataRow row = this.dataSet1.Tables[2].Rows[this.lb_filter.SelectedIndex];
				this.dataSet1.Tables[2].Rows.Remove(row);
			}
		}

		private void cbx_show_all_CheckedChanged(object sender, System.EventArgs e)
		{
			
		}

		private void cbx_show_all_Click(object sender, System.EventArgs e)
		{
			// Click runs after the box has toggled, so a box that differs from ib_show_all was just
			// unchecked or checked again. Reloading the entity list replaces the combo rows, and
			// the selection with them.
			if (this.cbx_show_all.Checked != this.ib_show_all) // user has just changed 'show all'
			{
				if (MessageBox.Show("Really refresh Entity-List? All data will be lost!", "Refresh?",MessageBoxButtons.YesNo) == DialogResult.Yes) 
				{
					LoadingEntities new_le = new LoadingEntities();
					new_le.Show();
					new_le.Refresh();

					// ib_show_all is updated before the reload, so later entity selections apply
					// the same setting to their attribute lists.
					if (this.cbx_show_all.Checked) 
					{
						this.ib_show_all = true;
						this.Load_Entities(this.ib_show_all);
					} 
					else 
					{
						this.ib_show_all = false;
						this.Load_Entities(this.ib_show_all);
					}
					new_le.Close();
				}
				else 
				{
					// Answering No toggles the box back, so ib_show_all and the list stay as they
					// were.
					this.cbx_show_all.Checked = !this.cbx_show_all.Checked;
				}
			}
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		
		}

		private void cbx_nonvis_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
