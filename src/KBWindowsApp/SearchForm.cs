/*
 * Searches knowledge-base articles and lists the hits in a data grid, either on a SQL server
 * through kb.DB or in a local XML file through kb.xmlInterface, as the LocalSave flag chooses. A
 * search reads the criteria controls and builds a query or an XML search. It binds the result,
 * collapses the criteria pane and records each hit's id in articleIdList. Selecting a row's first
 * column opens ItemDetailForm with that list and the shared RefreshTrigger, and the next
 * activation reruns the search when the trigger is set. In exchange mode the same search feeds
 * ExchangeButton_Click, which copies each hit to the other store and closes the form; closing
 * shows the form named by ReturnForm.
 */
using System;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;


namespace KBWindowsApp
{
	/// <summary>
	/// SearchForm.
	/// </summary>
	public class SearchForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label CategoryLabel;

		private System.Windows.Forms.TextBox SearchTextBox;
		private System.Windows.Forms.TextBox BeginDateTextBox;
		private System.Windows.Forms.TextBox EndDateTextBox;
		private System.Windows.Forms.ComboBox CategoryComboBox;
		private System.Windows.Forms.Button SearchButton;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.DataGrid dataGrid;
		/// <summary>
		/// Chooses what Dispose shows on close: "MainForm" reuses the Owner, "SearchForm" opens a
		/// new default SearchForm, and any other value, empty included, opens a new MainForm.
		/// </summary>
		private string ReturnForm;
		private System.Windows.Forms.Label MsgLabel;
		private System.Windows.Forms.Button PrintButton;

		/// <summary>
		/// Shared with each ItemDetailForm this form opens; a true Trigger at the next activation
		/// makes SearchForm_Activated rerun the search.
		/// </summary>
		private RefreshTrigger trig;
		private System.Windows.Forms.DataGridTableStyle TSSearch = new DataGridTableStyle();
		private System.Windows.Forms.DataGridColumnStyle TCViewDetails = new DataGridTextBoxColumn();
		private System.Windows.Forms.DataGridColumnStyle TCIssue = new DataGridTextBoxColumn();
		private System.Windows.Forms.DataGridColumnStyle TCResponse = new DataGridTextBoxColumn();

		private System.Windows.Forms.DataGridColumnStyle TCSection = new DataGridTextBoxColumn();
		private System.Windows.Forms.DataGridColumnStyle TCDate = new DataGridTextBoxColumn();
		private System.Windows.Forms.DataGridColumnStyle TCId = new DataGridTextBoxColumn();
		/// <summary>
		/// Set by CustomizeDataGrid, so the column styles and the table style are attached only on
		/// the first search that finds rows.
		/// </summary>
		private bool dataGridHasBeenCustomize = false;
		private bool ThereAreSearchResults = false;
		private bool ClickedGrid = false;

		private System.Data.DataSet ds;
		private DataView dv ;
		private kb.xmlInterface iface;
		/// <summary>
		/// True means searches read the local XML file and false means they query the server. In
		/// exchange mode it also sets the direction: true copies local hits to the server, false
		/// copies server hits to the file.
		/// </summary>
		private bool LocalSave = false;
		/// <summary>
		/// Holds what the constructors receive or read from Config: kb.DB takes it as its
		/// connection setting, and in local mode it goes to xmlInterface as the file to read.
		/// </summary>
		private string configFileName;
		private string sortString ;
		/// <summary>
		/// Hit count of the last search; ExchangeButton_Click and getGridArray walk exactly this
		/// many grid rows, and SearchCriteria sets it to zero first, so a search with no hits
		/// leaves both loops empty.
		/// </summary>
		private int rowCount;
		private System.Windows.Forms.Label CriteriaLabel;
		private System.Windows.Forms.Label ResultsLabel;
		private System.Windows.Forms.Label TextLabel;
		private System.Windows.Forms.Label BDateLabel;
		private System.Windows.Forms.Label EDateLabel;
		private System.Windows.Forms.Label DateLabel;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Tracks whether the criteria pane is open; OnResize and toolbar button 3 read it to redo
		/// or flip the layout.
		/// </summary>
		private bool CriteriaExpanded = true;
		/// <summary>
		/// Empty outside exchange mode; when set, local searches and NewXmlInterface use this file
		/// instead of configFileName.
		/// </summary>
		private string ExchangeXMLName = "";
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton6;
		private System.Windows.Forms.ToolBarButton toolBarButton7;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.Button ExchangeButton;
		/// <summary>
		/// Ids of the hits in the order the grid shows them, rebuilt after each search and on each
		/// grid paint, and handed to ItemDetailForm.
		/// </summary>
		private ArrayList articleIdList = new ArrayList();
		private System.Windows.Forms.Label SubCategoryLabel;
		private System.Windows.Forms.ComboBox SubCategoryComboBox;
		/// <summary>
		/// One row per category/subcategory pair; GetCategories and GetSubCategories build both
		/// combo lists from it, so each category's pairs must sit next to each other.
		/// </summary>
		private DataTable CategoriesAndSubCategories = new DataTable();
		private System.Windows.Forms.DateTimePicker dateTimePicker1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox dateCheckBox;
		private System.Windows.Forms.DateTimePicker dateTimePicker2;
		private System.Windows.Forms.Label EntryNumber;

		public SearchForm()
		{
			// Reads the local-save flag and the store name from the first two Config entries; this
			// constructor sets no return form, so closing this form opens a new MainForm.
			Config cfg = new Config();
			ArrayList CfgVars = new ArrayList();
			CfgVars = cfg.GetVariables();
			LocalSave = Convert.ToBoolean(CfgVars[0].ToString());
			configFileName = CfgVars[1].ToString();
			
			ds = new DataSet("xmlds");
			iface = new kb.xmlInterface();
			sortString = "";
			ClickedGrid = false;
			trig = new RefreshTrigger();
			ReturnForm = "";
			dataGridHasBeenCustomize = false;
			InitializeComponent();
			CriteriaExpanded = true;
			dataGrid.Visible = false;
			PrintButton.Visible = false;
			// Toolbar buttons 3 and 4 flip the criteria pane and print; they stay hidden until a
			// search finds rows.
			toolBar1.Buttons[4].Visible = false;
			toolBar1.Buttons[3].Visible = false;
			CategoryComboBox.SelectedValue = 1;

			// The pickers start on the last seven days, but dates only apply once the date check
			// box is ticked.
			dateTimePicker1.Value = DateTime.Now.AddDays(-7);
			dateTimePicker2.Value = DateTime.Now.AddDays(0);

		}

		/// <summary>
		/// Takes the calling form's position and size so the new window lands in the same place,
		/// and takes the store flag and name as arguments instead of from Config.
		/// </summary>
		public SearchForm(string originalFormName, int oldTop, int oldHeight, int oldLeft, int oldWidth, bool sl, string cName)
		{
			string configFileName = cName;
			this.configFileName = cName;
			this.LocalSave = sl;
			sortString = "";
			ArrayList items = new ArrayList();
			ClickedGrid = false;
			trig = new RefreshTrigger();
			ReturnForm = originalFormName;
			dataGridHasBeenCustomize = false;
			InitializeComponent();
			StartPosition = FormStartPosition.Manual;
			ClientSize = new System.Drawing.Size(oldWidth, oldHeight);
			this.Top=oldTop;
			this.Left=oldLeft;
			this.Width=oldWidth;
			this.Height=oldHeight;
			CriteriaExpanded = true;
			toolBar1.Buttons[4].Visible = false;
			toolBar1.Buttons[3].Visible = false;
				if(!LocalSave)
				{
					kb.DB myConnection = new kb.DB(configFileName);
					DataTable table = myConnection.RunQuery("select distinct category from kb..kb_items");
					CategoriesAndSubCategories = myConnection.RunQuery("select category, subcategory from kb..kb_items group by category, subcategory");
					foreach (DataRow row in table.Rows)
					{
						foreach (DataColumn col in table.Columns)
							items.Add(row[col].ToString());
					}
				}
				else
				{
					ds = new DataSet("xmlds");
					iface = new kb.xmlInterface();
					CategoriesAndSubCategories = iface.GetXmlSectionsSubSections(cName);
				}
				// Both branches end with the combo list built from CategoriesAndSubCategories; "
				// All..." is added as the entry that turns the category filter off in
				// SearchCriteria.
				items = GetCategories();
				items.Add(" All...");
				items.Sort();
				CategoryComboBox.DataSource = items;
				dataGrid.Visible = false;

				dateTimePicker1.Value = DateTime.Now.AddDays(-7);
				dateTimePicker2.Value = DateTime.Now.AddDays(0);
		}
		
		/// <summary>
		/// LocalFileName is the local store and the configured server is the other one;
		/// LocalToDBOption picks which side is searched, and so which way ExchangeButton_Click
		/// copies.
		/// </summary>
		public SearchForm(string LocalFileName, bool LocalToDBOption, int FormTop, int FormHeight, int FormLeft, int FormWidth)
		{
			// the local file is ExchangeXMLName, and the server the configured one
			configFileName = new Config().GetVariables()[1].ToString();
			LocalSave = LocalToDBOption;
			ExchangeXMLName = LocalFileName;
			sortString = "";
			ArrayList items = new ArrayList();
			ClickedGrid = false;
			trig = new RefreshTrigger();
			trig.Trigger=false;
			dataGridHasBeenCustomize = false;
			InitializeComponent();
			StartPosition = FormStartPosition.Manual;
			ClientSize = new System.Drawing.Size(FormWidth, FormHeight);
			this.Top=FormTop;
			this.Left=FormLeft;
			this.Width=FormWidth;
			this.Height=FormHeight;
			// Here the search button only fetches the rows to copy; the copy itself runs from the
			// exchange button.
			ExchangeButton.Visible = true;
			SearchButton.Text = "Get Data";
			CriteriaExpanded = true;
			toolBar1.Buttons[4].Visible = false;
			toolBar1.Buttons[3].Visible = false;
			if(!LocalToDBOption)
			{
				kb.DB myConnection = new kb.DB(configFileName);
				DataTable table = myConnection.RunQuery("select distinct category from kb..kb_items");
				CategoriesAndSubCategories = myConnection.RunQuery("select category, subcategory from kb..kb_items group by category, subcategory");
				foreach (DataRow row in table.Rows)
				{
					foreach (DataColumn col in table.Columns)
						items.Add(row[col].ToString());
				}
			}
			else
			{
				ds = new DataSet("xmlds");
				// Built through NewXmlInterface for the folder of LocalFileName, so the exchange
				// file is read where it lies.
				iface = NewXmlInterface();
				CategoriesAndSubCategories = iface.GetXmlSectionsSubSections(LocalFileName);
			}
			items = GetCategories();
			items.Add(" All...");
			items.Sort();
			CategoryComboBox.DataSource = items;
			dataGrid.Visible = false;

			dateTimePicker1.Value = DateTime.Now.AddDays(-7);
			dateTimePicker2.Value = DateTime.Now.AddDays(0);
		}
		/// <summary>
		/// Releases the XML interface's data when the form is collected.
		/// </summary>
		~SearchForm()
		{
			// iface is set only for a local file
			if (iface != null)
				iface.EmptyDataSet();
			iface = null;
		}

		/// <summary>
		/// The date text boxes are hidden, but SearchCriteria and ValidateInput read them, so
		/// filling or clearing them is what turns the date filter on or off. A picker value is
		/// turned into a general date-time string and cut at its first space, which leaves the date
		/// part when the culture puts a space between date and time.
		/// </summary>
		private void setDatePicker(bool state)
		{
			dateTimePicker1.Enabled = state;
			dateTimePicker2.Enabled = state;
			if (state)
			{
				BeginDateTextBox.Text = Convert.ToString(dateTimePicker1.Value);
				BeginDateTextBox.Text = BeginDateTextBox.Text.Substring(0, BeginDateTextBox.Text.IndexOf(" "));
				EndDateTextBox.Text = Convert.ToString(dateTimePicker2.Value);
				EndDateTextBox.Text = EndDateTextBox.Text.Substring(0, EndDateTextBox.Text.IndexOf(" "));
			}
			else
			{
				BeginDateTextBox.Text = "";
				EndDateTextBox.Text = "";
			}
		}

		/// <summary>
		/// Hands over to the next form before the base dispose: that form is shown and given this
		/// window's top, left, width and height so it takes its place on screen. This happens
		/// whatever the disposing flag is.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			switch (ReturnForm)
			{
				case "MainForm":
					Owner.Show();
					Owner.Top = this.Top;
					Owner.Height = this.Height;
					Owner.Left = this.Left;
					Owner.Width = this.Width;
					Owner.Activate();
					break;
				case "SearchForm":
					// A fresh SearchForm from the default constructor reads its settings from
					// Config again.
					SearchForm sf2 = new SearchForm();
					sf2.Show();
					sf2.Top = this.Top;
					sf2.Height = this.Height;
					sf2.Left = this.Left;
					sf2.Width = this.Width;
					break;
				default:
					MainForm mf = new MainForm();
					mf.Show();
					mf.Top = this.Top;
					mf.Height = this.Height;
					mf.Left = this.Left;
					mf.Width = this.Width;
					mf.Activate();
					break;
			}
			dataGrid.Dispose();
			CategoryComboBox.Dispose();
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SearchForm));
			this.TextLabel = new System.Windows.Forms.Label();
			this.BDateLabel = new System.Windows.Forms.Label();
			this.EDateLabel = new System.Windows.Forms.Label();
			this.CategoryLabel = new System.Windows.Forms.Label();
			this.SearchTextBox = new System.Windows.Forms.TextBox();
			this.BeginDateTextBox = new System.Windows.Forms.TextBox();
			this.EndDateTextBox = new System.Windows.Forms.TextBox();
			this.CategoryComboBox = new System.Windows.Forms.ComboBox();
			this.SearchButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.MsgLabel = new System.Windows.Forms.Label();
			this.PrintButton = new System.Windows.Forms.Button();
			this.DateLabel = new System.Windows.Forms.Label();
			this.CriteriaLabel = new System.Windows.Forms.Label();
			this.ResultsLabel = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.ExchangeButton = new System.Windows.Forms.Button();
			this.SubCategoryLabel = new System.Windows.Forms.Label();
			this.SubCategoryComboBox = new System.Windows.Forms.ComboBox();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.dateCheckBox = new System.Windows.Forms.CheckBox();
			this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
			this.EntryNumber = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// TextLabel
			// 
			this.TextLabel.BackColor = System.Drawing.Color.Transparent;
			this.TextLabel.Location = new System.Drawing.Point(16, 32);
			this.TextLabel.Name = "TextLabel";
			this.TextLabel.Size = new System.Drawing.Size(72, 16);
			this.TextLabel.TabIndex = 0;
			this.TextLabel.Text = "Search Text";
			// 
			// BDateLabel
			// 
			this.BDateLabel.BackColor = System.Drawing.Color.Transparent;
			this.BDateLabel.Location = new System.Drawing.Point(56, 184);
			this.BDateLabel.Name = "BDateLabel";
			this.BDateLabel.Size = new System.Drawing.Size(64, 16);
			this.BDateLabel.TabIndex = 1;
			this.BDateLabel.Text = "Begin Date";
			// 
			// EDateLabel
			// 
			this.EDateLabel.BackColor = System.Drawing.Color.Transparent;
			this.EDateLabel.Location = new System.Drawing.Point(56, 240);
			this.EDateLabel.Name = "EDateLabel";
			this.EDateLabel.Size = new System.Drawing.Size(64, 16);
			this.EDateLabel.TabIndex = 2;
			this.EDateLabel.Text = "End Date";
			// 
			// CategoryLabel
			// 
			this.CategoryLabel.BackColor = System.Drawing.Color.Transparent;
			this.CategoryLabel.Location = new System.Drawing.Point(32, 296);
			this.CategoryLabel.Name = "CategoryLabel";
			this.CategoryLabel.Size = new System.Drawing.Size(64, 16);
			this.CategoryLabel.TabIndex = 3;
			this.CategoryLabel.Text = "Category";
			// 
			// SearchTextBox
			// 
			this.SearchTextBox.BackColor = System.Drawing.Color.White;
			this.SearchTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SearchTextBox.Location = new System.Drawing.Point(32, 104);
			this.SearchTextBox.Name = "SearchTextBox";
			this.SearchTextBox.Size = new System.Drawing.Size(216, 23);
			this.SearchTextBox.TabIndex = 1;
			this.SearchTextBox.Text = "";
			// 
			// BeginDateTextBox
			// 
			this.BeginDateTextBox.BackColor = System.Drawing.Color.White;
			this.BeginDateTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.BeginDateTextBox.Location = new System.Drawing.Point(48, 208);
			this.BeginDateTextBox.Name = "BeginDateTextBox";
			this.BeginDateTextBox.Size = new System.Drawing.Size(192, 23);
			this.BeginDateTextBox.TabIndex = 2;
			this.BeginDateTextBox.Text = "";
			this.BeginDateTextBox.Visible = false;
			// 
			// EndDateTextBox
			// 
			this.EndDateTextBox.BackColor = System.Drawing.Color.White;
			this.EndDateTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.EndDateTextBox.Location = new System.Drawing.Point(48, 272);
			this.EndDateTextBox.Name = "EndDateTextBox";
			this.EndDateTextBox.Size = new System.Drawing.Size(192, 23);
			this.EndDateTextBox.TabIndex = 3;
			this.EndDateTextBox.Text = "";
			this.EndDateTextBox.Visible = false;
			// 
			// CategoryComboBox
			// 
			this.CategoryComboBox.BackColor = System.Drawing.Color.White;
			this.CategoryComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CategoryComboBox.Location = new System.Drawing.Point(32, 320);
			this.CategoryComboBox.MaxDropDownItems = 30;
			this.CategoryComboBox.Name = "CategoryComboBox";
			this.CategoryComboBox.Size = new System.Drawing.Size(224, 24);
			this.CategoryComboBox.TabIndex = 4;
			this.CategoryComboBox.SelectedIndexChanged += new System.EventHandler(this.CategoryComboBox_SelectedIndexChanged);
			// 
			// SearchButton
			// 
			this.SearchButton.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.SearchButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SearchButton.ForeColor = System.Drawing.Color.Navy;
			this.SearchButton.Location = new System.Drawing.Point(32, 424);
			this.SearchButton.Name = "SearchButton";
			this.SearchButton.Size = new System.Drawing.Size(72, 24);
			this.SearchButton.TabIndex = 5;
			this.SearchButton.Text = "&Search";
			this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.BackColor = System.Drawing.Color.Transparent;
			this.CancelButton.Location = new System.Drawing.Point(392, 408);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(96, 32);
			this.CancelButton.TabIndex = 6;
			this.CancelButton.Text = "E&xit not visible";
			this.CancelButton.Visible = false;
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// dataGrid
			// 
			this.dataGrid.AlternatingBackColor = System.Drawing.Color.LightGoldenrodYellow;
			this.dataGrid.BackColor = System.Drawing.Color.White;
			this.dataGrid.BackgroundColor = System.Drawing.Color.White;
			this.dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.dataGrid.CaptionBackColor = System.Drawing.Color.White;
			this.dataGrid.CaptionFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.dataGrid.CaptionForeColor = System.Drawing.Color.White;
			this.dataGrid.DataMember = "";
			this.dataGrid.FlatMode = true;
			this.dataGrid.Font = new System.Drawing.Font("Tahoma", 8F);
			this.dataGrid.ForeColor = System.Drawing.Color.White;
			this.dataGrid.GridLineColor = System.Drawing.Color.LightGray;
			this.dataGrid.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
			this.dataGrid.HeaderBackColor = System.Drawing.Color.MediumBlue;
			this.dataGrid.HeaderFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.dataGrid.HeaderForeColor = System.Drawing.Color.Transparent;
			this.dataGrid.LinkColor = System.Drawing.Color.RoyalBlue;
			this.dataGrid.Location = new System.Drawing.Point(344, 104);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.ParentRowsBackColor = System.Drawing.Color.DarkSlateBlue;
			this.dataGrid.ParentRowsForeColor = System.Drawing.Color.Transparent;
			this.dataGrid.PreferredRowHeight = 82;
			this.dataGrid.RowHeadersVisible = false;
			this.dataGrid.RowHeaderWidth = 1;
			this.dataGrid.SelectionBackColor = System.Drawing.Color.DarkSlateBlue;
			this.dataGrid.SelectionForeColor = System.Drawing.Color.GhostWhite;
			this.dataGrid.Size = new System.Drawing.Size(272, 120);
			this.dataGrid.TabIndex = 9;
			this.dataGrid.Click += new System.EventHandler(this.dataGrid_Click);
			this.dataGrid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGrid_MouseUp);
			this.dataGrid.Layout += new System.Windows.Forms.LayoutEventHandler(this.dataGrid_Layout);
			this.dataGrid.CurrentCellChanged += new System.EventHandler(this.dataGrid_CurrentCellChanged);
			this.dataGrid.Paint += new System.Windows.Forms.PaintEventHandler(this.dataGrid_Paint);
			// 
			// MsgLabel
			// 
			this.MsgLabel.BackColor = System.Drawing.Color.Transparent;
			this.MsgLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MsgLabel.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
			this.MsgLabel.Location = new System.Drawing.Point(432, 8);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(184, 40);
			this.MsgLabel.TabIndex = 20;
			// 
			// PrintButton
			// 
			this.PrintButton.BackColor = System.Drawing.SystemColors.Control;
			this.PrintButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.PrintButton.ForeColor = System.Drawing.Color.Navy;
			this.PrintButton.Location = new System.Drawing.Point(520, 416);
			this.PrintButton.Name = "PrintButton";
			this.PrintButton.Size = new System.Drawing.Size(72, 24);
			this.PrintButton.TabIndex = 8;
			this.PrintButton.Text = "&Print";
			this.PrintButton.Visible = false;
			this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
			// 
			// DateLabel
			// 
			this.DateLabel.BackColor = System.Drawing.Color.Transparent;
			this.DateLabel.Location = new System.Drawing.Point(56, 144);
			this.DateLabel.Name = "DateLabel";
			this.DateLabel.Size = new System.Drawing.Size(192, 16);
			this.DateLabel.TabIndex = 30;
			this.DateLabel.Text = "Search on Date (format mm/dd/yyyy)";
			// 
			// CriteriaLabel
			// 
			this.CriteriaLabel.BackColor = System.Drawing.Color.Transparent;
			this.CriteriaLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CriteriaLabel.Location = new System.Drawing.Point(48, 0);
			this.CriteriaLabel.Name = "CriteriaLabel";
			this.CriteriaLabel.Size = new System.Drawing.Size(72, 24);
			this.CriteriaLabel.TabIndex = 14;
			this.CriteriaLabel.Text = "Criteria";
			// 
			// ResultsLabel
			// 
			this.ResultsLabel.BackColor = System.Drawing.Color.Transparent;
			this.ResultsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ResultsLabel.Location = new System.Drawing.Point(336, 0);
			this.ResultsLabel.Name = "ResultsLabel";
			this.ResultsLabel.Size = new System.Drawing.Size(72, 24);
			this.ResultsLabel.TabIndex = 15;
			this.ResultsLabel.Text = "Results";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Black;
			this.panel1.Location = new System.Drawing.Point(320, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(8, 320);
			this.panel1.TabIndex = 16;
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButton5,
																						this.toolBarButton6,
																						this.toolBarButton1,
																						this.toolBarButton7,
																						this.toolBarButton2});
			this.toolBar1.ButtonSize = new System.Drawing.Size(96, 32);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(624, 46);
			this.toolBar1.TabIndex = 31;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.ImageIndex = 1;
			// 
			// toolBarButton6
			// 
			this.toolBarButton6.ImageIndex = 2;
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.ImageIndex = 0;
			// 
			// toolBarButton7
			// 
			this.toolBarButton7.ImageIndex = 3;
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.ImageIndex = 4;
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(96, 32);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ExchangeButton
			// 
			this.ExchangeButton.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.ExchangeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ExchangeButton.ForeColor = System.Drawing.Color.Navy;
			this.ExchangeButton.Location = new System.Drawing.Point(168, 424);
			this.ExchangeButton.Name = "ExchangeButton";
			this.ExchangeButton.Size = new System.Drawing.Size(96, 24);
			this.ExchangeButton.TabIndex = 32;
			this.ExchangeButton.Text = "Exchange Data";
			this.ExchangeButton.Visible = false;
			this.ExchangeButton.Click += new System.EventHandler(this.ExchangeButton_Click);
			// 
			// SubCategoryLabel
			// 
			this.SubCategoryLabel.Location = new System.Drawing.Point(48, 360);
			this.SubCategoryLabel.Name = "SubCategoryLabel";
			this.SubCategoryLabel.Size = new System.Drawing.Size(72, 16);
			this.SubCategoryLabel.TabIndex = 33;
			this.SubCategoryLabel.Text = "SubCategory";
			this.SubCategoryLabel.Visible = false;
			// 
			// SubCategoryComboBox
			// 
			this.SubCategoryComboBox.Location = new System.Drawing.Point(48, 376);
			this.SubCategoryComboBox.Name = "SubCategoryComboBox";
			this.SubCategoryComboBox.Size = new System.Drawing.Size(208, 21);
			this.SubCategoryComboBox.TabIndex = 34;
			this.SubCategoryComboBox.Visible = false;
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.Enabled = false;
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateTimePicker1.Location = new System.Drawing.Point(48, 200);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.TabIndex = 35;
			this.dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
			// 
			// dateCheckBox
			// 
			this.dateCheckBox.Location = new System.Drawing.Point(48, 168);
			this.dateCheckBox.Name = "dateCheckBox";
			this.dateCheckBox.Size = new System.Drawing.Size(104, 16);
			this.dateCheckBox.TabIndex = 36;
			this.dateCheckBox.Text = "use date criteria";
			this.dateCheckBox.CheckedChanged += new System.EventHandler(this.dateCheckBox_CheckedChanged);
			// 
			// dateTimePicker2
			// 
			this.dateTimePicker2.Enabled = false;
			this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateTimePicker2.Location = new System.Drawing.Point(48, 256);
			this.dateTimePicker2.Name = "dateTimePicker2";
			this.dateTimePicker2.TabIndex = 37;
			this.dateTimePicker2.ValueChanged += new System.EventHandler(this.dateTimePicker2_ValueChanged);
			// 
			// EntryNumber
			// 
			this.EntryNumber.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.EntryNumber.Location = new System.Drawing.Point(376, 64);
			this.EntryNumber.Name = "EntryNumber";
			this.EntryNumber.Size = new System.Drawing.Size(176, 16);
			this.EntryNumber.TabIndex = 38;
			// 
			// SearchForm
			// 
			this.AcceptButton = this.SearchButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(624, 461);
			this.Controls.Add(this.EntryNumber);
			this.Controls.Add(this.dateTimePicker2);
			this.Controls.Add(this.dateCheckBox);
			this.Controls.Add(this.dateTimePicker1);
			this.Controls.Add(this.SubCategoryComboBox);
			this.Controls.Add(this.SubCategoryLabel);
			this.Controls.Add(this.ExchangeButton);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ResultsLabel);
			this.Controls.Add(this.CriteriaLabel);
			this.Controls.Add(this.DateLabel);
			this.Controls.Add(this.PrintButton);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.dataGrid);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.SearchButton);
			this.Controls.Add(this.CategoryComboBox);
			this.Controls.Add(this.EndDateTextBox);
			this.Controls.Add(this.BeginDateTextBox);
			this.Controls.Add(this.SearchTextBox);
			this.Controls.Add(this.CategoryLabel);
			this.Controls.Add(this.EDateLabel);
			this.Controls.Add(this.BDateLabel);
			this.Controls.Add(this.TextLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SearchForm";
			this.Text = "infoBox Search";
			this.Resize += new System.EventHandler(this.OnResize);
			this.Activated += new System.EventHandler(this.SearchForm_Activated);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Enter also lands here, since this button is the form's AcceptButton.
		/// </summary>
		private void SearchButton_Click(object sender, System.EventArgs e)
		{
			SearchCriteria();
		}
		/// <summary>
		/// Maps a column style to each alias the server query returns; section and id get width
		/// zero, so the id stays in column 5 for the code that reads ids by index, without being
		/// shown.
		/// </summary>
		private void CustomizeDataGrid()
		{
			dataGridHasBeenCustomize = true;
			TSSearch.MappingName = dataGrid.DataMember;

			TCViewDetails.MappingName = "ViewDetails";
			TCViewDetails.HeaderText = "";
			TCViewDetails.Alignment = System.Windows.Forms.HorizontalAlignment.Left;
			TCViewDetails.Alignment = System.Windows.Forms.HorizontalAlignment.Left;
			TSSearch.GridColumnStyles.Add(TCViewDetails);

			TCIssue.MappingName = "Issue";
			TCIssue.HeaderText = "Article";
			TSSearch.GridColumnStyles.Add(TCIssue);

			TCResponse.MappingName = "Response";
			TCResponse.HeaderText = "Response";
			TSSearch.GridColumnStyles.Add(TCResponse);

			TCSection.MappingName = "section";
			TCSection.HeaderText = "";
			TCSection.Width =0;
			TSSearch.GridColumnStyles.Add(TCSection);

			TCDate.MappingName = "date";
			TCDate.HeaderText = "Date";
			TCDate.Width = dataGrid.Width/10;
			TSSearch.GridColumnStyles.Add(TCDate);

			TCId.MappingName = "id";
			TCId.HeaderText = "";
			TCId.Width = 0;
			TSSearch.GridColumnStyles.Add(TCId);
			// The style is added once, after its columns: Mono refuses a second table style with
			// the same mapping name, even the same one, and shows no column added after it.
			dataGrid.TableStyles.Add(TSSearch);
		}
		/// <summary>
		/// The style object is the one attached in CustomizeDataGrid, so calls after the first
		/// search restyle the grid in place.
		/// </summary>
		private void formatGrid()
		{
			TSSearch.AlternatingBackColor = Color.White;
			TSSearch.BackColor = Color.White;
			TSSearch.ForeColor = Color.MidnightBlue;
			dataGrid.ForeColor = TSSearch.ForeColor;
			TSSearch.RowHeaderWidth = 1;
			TSSearch.RowHeadersVisible = false;
			TSSearch.HeaderBackColor = Color.MidnightBlue;
			TSSearch.HeaderForeColor = Color.White;
			TSSearch.GridLineColor = Color.LightGray;
			TSSearch.GridLineStyle = DataGridLineStyle.Solid;
			TSSearch.HeaderFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
			TSSearch.HeaderForeColor = Color.White;
			TSSearch.LinkColor = Color.Teal;
			TSSearch.PreferredRowHeight = 35;
			TSSearch.SelectionBackColor = Color.CadetBlue;
			TSSearch.SelectionForeColor = Color.White;
		}
		private void hideItemNumberColumn( int itemIndex)
		{
			DataGridTableStyle tableStyle = new DataGridTableStyle();
			tableStyle.MappingName = dataGrid.DataMember;
			dataGrid.TableStyles.Add(tableStyle);
		}

		private void ResizeGridColumns()
		{
			dataGrid.TableStyles.Add(TSSearch);

			dataGrid.TableStyles[0].GridColumnStyles[0].Width = dataGrid.Width/8;
			dataGrid.TableStyles[0].GridColumnStyles[1].Width = dataGrid.Width/3;
			dataGrid.TableStyles[0].GridColumnStyles[2].Width = Convert.ToInt32(dataGrid.Width/2.3);
			dataGrid.TableStyles[0].GridColumnStyles[3].Width = 0;
			dataGrid.TableStyles[0].GridColumnStyles[4].Width = dataGrid.Width/10;
		}

		/// <summary>
		/// Doubles each single quote so the value cannot end the SQL string literal it is placed
		/// in, e.g. it's becomes it''s; null gives an empty string.
		/// </summary>
		private static string SqlEscape(string value)
		{
			if (value == null) return "";
			return value.Replace("'", "''");
		}
		
		/// <summary>
		/// Resets the hit state, validates the criteria and, when they pass, searches the server or
		/// the XML file. With rows it binds them, collapses the criteria pane, refills
		/// articleIdList and shows the result toolbar buttons; with none it hides the grid and
		/// reopens the pane. Invalid input hides the grid and the print controls without searching.
		/// </summary>
		private void SearchCriteria()
		{
			ThereAreSearchResults = false;
			rowCount = 0;
			string subCategory = "";
			DataTable table = new DataTable();
			bool InputIsValid = ValidateInput();
			if (InputIsValid)
			{
				dataGrid.Visible = true;
				if (!LocalSave)
				{
					// Without a picked date the bounds span a wide fixed range, so the date
					// clauses can always be appended.
					string dateBegin = " and dateModified > '01/01/1990'";
					string dateEnd = " and dateModified < '01/01/2100'";
					if (BeginDateTextBox.Text != "") dateBegin = " and dateModified > '"+SqlEscape(BeginDateTextBox.Text)+"'";
					// the end date is taken whole: the bound is midnight of the day after it
					if (EndDateTextBox.Text != "") dateEnd = " and dateModified < '"+SqlEscape(Convert.ToDateTime(EndDateTextBox.Text).AddDays(1).ToShortDateString())+"'";
					
					string searchExpression; 
					// Matches the text anywhere in the title, response or keywords.
					if (SearchTextBox.Text == "") searchExpression = "";
					else searchExpression = " and (title like '%" +SqlEscape(SearchTextBox.Text)+"%' or response like '%"+SqlEscape(SearchTextBox.Text)+"%' or keywords like '%"+SqlEscape(SearchTextBox.Text)+"%')";

					string categoryExpression;
					// For " All..." the where clause is kept with a condition on itemid, so the
					// appended clauses, which all begin with "and", still follow a where.
					if (CategoryComboBox.SelectedItem.ToString() == " All...") categoryExpression = " where itemid > 0 ";
					else categoryExpression = " where category = '"+SqlEscape(CategoryComboBox.SelectedItem.ToString())+"'";

					string Zquery;
					// The subcategory filter applies only when its combo box is shown and is not
					// on " All...".
					if(SubCategoryComboBox.Visible && SubCategoryComboBox.SelectedValue.ToString() != " All...")
					{
						subCategory = SubCategoryComboBox.SelectedValue.ToString();
						Zquery = "select '(ViewDetails)' as 'ViewDetails', title 'Issue', left(response, 35) 'Response', category 'section', dateModified 'date', itemid 'id' from kb..kb_items" + categoryExpression + searchExpression+dateBegin+dateEnd+"and subcategory = '"+SqlEscape(subCategory)+"'";
					}
					else
						Zquery = "select '(ViewDetails)' as 'ViewDetails', title 'Issue', left(response, 35) 'Response', category 'section', dateModified 'date', itemid 'id' from kb..kb_items" + categoryExpression + searchExpression+dateBegin+dateEnd;
					
					// The server is read from Config at search time, not from the configFileName
					// field.
					Config cfg = new Config();
					ArrayList CfgVars = new ArrayList();
					CfgVars = cfg.GetVariables();
					string configFileName = CfgVars[1].ToString();

					kb.DB myConnection = new kb.DB(configFileName);
					table = myConnection.RunQuery(Zquery);
					// With no rows the grid keeps its previous binding; the branch below hides it.
					if (table.Rows.Count > 0)
					{
						rowCount = table.Rows.Count;
					
						ds = new DataSet();
						ds.Tables.Add(table);
						string tabName = ds.Tables[0].TableName.ToString();
						formatGrid();
						dataGrid.SetDataBinding(ds,tabName);
					}

				}
				else
				{
					// Drops the previous data set and, in local mode, rebuilds the interface so
					// the search starts from empty data.
					resetXmlInterfaceObject();
					if(SubCategoryComboBox.Visible) subCategory = SubCategoryComboBox.SelectedValue.ToString();
					// In exchange mode the exchange file is searched instead of the configured
					// name; the result is read from its "xmlDT" table.
					ds = iface.GetSearchDS(SearchTextBox.Text, 45,BeginDateTextBox.Text,EndDateTextBox.Text, CategoryComboBox.SelectedItem.ToString(), subCategory, ExchangeXMLName != "" ? ExchangeXMLName : configFileName);
					table = ds.Tables["xmlDT"];
					
					formatGrid();
					dataGrid.SetDataBinding(ds,"xmlDT");
				}

				if (table.Rows.Count>0)
				{
					rowCount = table.Rows.Count;

					ThereAreSearchResults = true;
					ResultsLabel.Visible = true;
					panel1.Visible = true;
					MsgLabel.Text = "";
					MsgLabel.Visible = false;
					ToggleCriteriaSize(false);
					if (!dataGridHasBeenCustomize) CustomizeDataGrid();
					
					articleIdList.Clear();

					// Column 5 is the hidden id column; reading through the grid indexer gives the
					// ids in the order the grid displays them.
					int ij = 0;
					for (ij=0;ij<rowCount;ij++)
					{
						articleIdList.Add(Convert.ToInt32(dataGrid[ij,5]));
					}
					EntryNumber.Text = Convert.ToString(ij)+" articles found";
					toolBar1.Buttons[4].Visible = true;
					toolBar1.Buttons[3].Visible = true;
					// The current cell goes to column 1 of the first row; selecting a cell in
					// column 0 would open the detail form.
					DataGridCell cell = new DataGridCell(0, 2);
					cell.ColumnNumber = 1;
					cell.RowNumber = 0;
					dataGrid.CurrentCell = cell;
					dataGrid.CaptionText = CategoryComboBox.SelectedItem.ToString();

				}
				else
				{
					EntryNumber.Text = "0 articles found";
					ThereAreSearchResults = false;
					ResultsLabel.Visible = false;
					panel1.Visible = false;
					MsgLabel.Text = "No results found";
					MsgLabel.Visible = true;
					dataGrid.Visible = false;
					ToggleCriteriaSize(true);
				}
			}
			else
			{
				PrintButton.Visible = false;
				toolBar1.Buttons[4].Visible = false;
				dataGrid.Visible = false;
			}
		}
		/// <summary>
		/// Lets SearchForm_Activated rerun the search without an event.
		/// </summary>
		private void MockSearchButton_Click()
		{
			SearchCriteria();
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Dates are checked only when either text box is filled. Then both must parse, and the end
		/// must not be before the begin; equal dates pass. A null selected category makes ToString
		/// throw, and that catch runs last, so its message replaces any date message.
		/// </summary>
		private bool ValidateInput()
		{
			bool isValid = true;
			MsgLabel.Text="";
			
			try
			{
				if (BeginDateTextBox.Text !="" || EndDateTextBox.Text !="")
				{
					DateTime dateTest1 = Convert.ToDateTime(BeginDateTextBox.Text);
					DateTime dateTest2 = Convert.ToDateTime(EndDateTextBox.Text);
					if (dateTest2 < dateTest1)
					{
						MsgLabel.Text = "End date is before Begin date";
						isValid = false;
					}
				}
					
			}
			catch
			{
				isValid = false;
				MsgLabel.Text = "Invalid dates. Use 'mm/dd/yyyy' format";
			}
			try
			{
				if (CategoryComboBox.SelectedItem.ToString() == "") isValid =false;
			}
			catch
			{
				isValid = false;
				MsgLabel.Text = "Category selection is invalid";
			}
			return isValid;
		}

		/// <summary>
		/// Lays the form out in one of two states. Big puts the criteria controls at left 30 with
		/// their designer widths; otherwise they move to left 0 with width zero, so the results
		/// take the whole width. The divider and the grid are then placed from the text box's right
		/// edge. Collapsed, the divider sits at 10 and the grid at 21, so a form 640 wide gives a
		/// grid 640 - 21 - 25 = 594 wide. Expanded, the text box ends at 246, the grid starts at
		/// 267 and is 348 wide.
		/// </summary>
		private void ToggleCriteriaSize(bool Big)
		{
			CriteriaLabel.Top = toolBar1.Bottom + 5;
			ResultsLabel.Top = CriteriaLabel.Top;
			TextLabel.Top = SearchTextBox.Top-SearchTextBox.Height-2;
			   
			if (Big)
			{
				TextLabel.Left = 30;
				SearchTextBox.Left = TextLabel.Left;

				DateLabel.Left = SearchTextBox.Left;
				BDateLabel.Left = SearchTextBox.Left + 5;
				BeginDateTextBox.Left = SearchTextBox.Left+5;
				EDateLabel.Left = SearchTextBox.Left+5;
				EndDateTextBox.Left = SearchTextBox.Left + 5;
				CategoryLabel.Left = SearchTextBox.Left;
				CategoryComboBox.Left = SearchTextBox.Left;
				SearchButton.Left = SearchTextBox.Left;
				ExchangeButton.Left = ResultsLabel.Right+5;
				SubCategoryLabel.Left = SearchButton.Left+5;
				SubCategoryComboBox.Left = SubCategoryLabel.Left;
				dateCheckBox.Left = SearchTextBox.Left+5;
				dateTimePicker1.Left = SearchTextBox.Left+5;
				dateTimePicker2.Left = SearchTextBox.Left+5;
				
				CriteriaLabel.Visible = true;
				

				CriteriaLabel.Left = 48;
				TextLabel.Width = 72;
				SearchTextBox.Width = 216;
				DateLabel.Width = 192;
				BDateLabel.Width = 64;
				BeginDateTextBox.Width = 192;
				EDateLabel.Width = 64;
				EndDateTextBox.Width = 192;
				CategoryLabel.Width = 64;
				CategoryComboBox.Width = 224;
				SubCategoryLabel.Width = 72;
				SubCategoryComboBox.Width = 208;
				dateCheckBox.Width = 104;
				dateTimePicker1.Width = 192;
				dateTimePicker2.Width = 192;
				
				CriteriaExpanded = true;
				SearchButton.Visible = true;
			}
			else
			{
				TextLabel.Left = 0;
				SearchTextBox.Left = TextLabel.Left;

				DateLabel.Left = SearchTextBox.Left;
				BDateLabel.Left = SearchTextBox.Left+5;
				BeginDateTextBox.Left = SearchTextBox.Left+5;
				EDateLabel.Left = SearchTextBox.Left+5;
				EndDateTextBox.Left = SearchTextBox.Left+5;
				CategoryLabel.Left = SearchTextBox.Left;
				CategoryComboBox.Left = SearchTextBox.Left;
				SearchButton.Left = SearchTextBox.Left;
				ExchangeButton.Left = ResultsLabel.Right+5;
				SubCategoryLabel.Left = SearchButton.Left+5;
				SubCategoryComboBox.Left = SubCategoryLabel.Left;
				dateCheckBox.Left = SearchTextBox.Left+5;
				dateTimePicker1.Left = SearchTextBox.Left+5;
				dateTimePicker2.Left = SearchTextBox.Left+5;
				
				CriteriaLabel.Visible = false;
				
				CriteriaLabel.Left = 0;
				TextLabel.Width = 0;
				SearchTextBox.Width = TextLabel.Width;
				DateLabel.Width = TextLabel.Width;
				BDateLabel.Width = TextLabel.Width;
				BeginDateTextBox.Width = TextLabel.Width;
				EDateLabel.Width = TextLabel.Width;
				EndDateTextBox.Width = TextLabel.Width;
				CategoryLabel.Width = TextLabel.Width;
				CategoryComboBox.Width = TextLabel.Width;
				SubCategoryLabel.Width = TextLabel.Width;
				SubCategoryComboBox.Width = TextLabel.Width;
				dateCheckBox.Width = TextLabel.Width;
				dateTimePicker1.Width = TextLabel.Width;
				dateTimePicker2.Width = TextLabel.Width;
				
				CriteriaExpanded = false;
				SearchButton.Visible = false;
			}
			panel1.Left = SearchTextBox.Right+10;
			panel1.Width = 1;
			panel1.Height = this.Height - toolBar1.Bottom;
			
			// The search button goes below the subcategory box, and the hidden cancel button and
			// the print button follow it to the right with 20-pixel gaps.
			SearchButton.Top = SubCategoryComboBox.Bottom+10;
			ExchangeButton.Top = ResultsLabel.Top;
			CancelButton.Top = SearchButton.Top;
			CancelButton.Left = SearchButton.Left+(SearchButton.Width+20);
			PrintButton.Top = CancelButton.Top;
			PrintButton.Left = CancelButton.Left + (CancelButton.Width+20);
			dataGrid.Left = panel1.Right + 10;
			dataGrid.Width = this.Width - dataGrid.Left -25;
			dataGrid.Top = SearchTextBox.Top;
			dataGrid.Height = this.Height-dataGrid.Top-toolBar1.Bottom-25;
			EntryNumber.Top = dataGrid.Top-EntryNumber.Height;
			MsgLabel.Left = dataGrid.Left + dataGrid.Width/2;
			MsgLabel.Top = dataGrid.Top;
				// Column widths are recomputed only when collapsing; the expanded layout keeps the
				// previous ones.
				if(!Big)ReSizeDataGridColumns();

		}
		/// <summary>
		/// Splits the grid width among the four shown columns by integer division; a grid 594 wide
		/// gives 54, 198, 297 and 74.
		/// </summary>
		private void ReSizeDataGridColumns()
		{
			TCViewDetails.Width = dataGrid.Width/11;
			TCIssue.Width = dataGrid.Width/3;
			TCResponse.Width = dataGrid.Width/2;
			TCDate.Width = dataGrid.Width/8;
		}
		/// <summary>
		/// Reapplies the current pane state to the new form size.
		/// </summary>
		private void OnResize(object sender, System.EventArgs e)
		{
			ToggleCriteriaSize(CriteriaExpanded);
		}

		private void PrintButton_Click(object sender, System.EventArgs e)
		{
			PrintForm myForm = new PrintForm( ds);
			
			myForm.Show();
		}

		/// <summary>
		/// Selecting a cell in column 0, the "(ViewDetails)" column, opens that row's article. The
		/// id comes from hidden column 5, and the detail form gets this window's geometry, the
		/// shared trigger, the store settings and the id list; this form then hides. Any exception
		/// is shown in the message label instead of leaving the event.
		/// </summary>
		protected void dataGrid_CurrentCellChanged(object sender, System.EventArgs e)
		{
			try
			{
				sortString = dv.Sort.ToString();
			}
			catch
			{
			}
			try
			{
				string identNum; 
				string rowIdent; 
				int currentRow = dataGrid.CurrentCell.RowNumber;
				int currentCol = dataGrid.CurrentCell.ColumnNumber;
				
				if (currentCol == 0)
				{
					rowIdent = dataGrid[currentRow,currentCol].ToString();
					
					identNum = dataGrid[currentRow,5].ToString();
					string myForm = this.Name;
					// Cleared before the detail form opens, so a true value at the next activation
					// can only come from after this point.
					trig.Trigger = false;
					ItemDetailForm myDetailForm = new ItemDetailForm(myForm,  
						identNum,this.Top,this.Height,this.Left,this.Width, trig, LocalSave, articleIdList, configFileName);
					myDetailForm.Owner = this;
					myDetailForm.Show();
					this.Visible = false;
					this.Hide();

				}
			
			}
			catch (Exception ex)
			{
				// the details could not be opened: the search tells why
				MsgLabel.Text = ex.Message;
				MsgLabel.Visible = true;
			}
		}
		/// <summary>
		/// Reruns the search with the current criteria when the trigger is set; the flag is cleared
		/// first, so each setting gives one rerun.
		/// </summary>
		private void SearchForm_Activated(object sender, System.EventArgs e)
		{
			this.Visible=true;
			if(trig.Trigger)
			{
				trig.Trigger=false;
				MockSearchButton_Click();
			}
		}
		// In exchange mode the configured value is the server, so the xmlInterface is made for the
		// folder of the named local file, which it creates and seeds when it is missing.
		private kb.xmlInterface NewXmlInterface()
		{
			if (ExchangeXMLName == "")
				return new kb.xmlInterface();
			// ExchangeXMLName must contain a backslash; the folder is the text before the last
			// one, e.g. dir\file.xml gives dir.
			return new kb.xmlInterface(ExchangeXMLName.Substring(0, ExchangeXMLName.LastIndexOf("\\")));
		}
		/// <summary>
		/// Runs before each XML search: clears and disposes the current data set and, in local
		/// mode, empties the old interface's data and makes a new one through NewXmlInterface.
		/// </summary>
		private void resetXmlInterfaceObject()
		{
			ds.Clear();
			ds.Dispose();
			if (LocalSave)
			{
				iface.EmptyDataSet();
				iface = null;
				iface = NewXmlInterface();
			}
			try
			{
				sortString = dv.Sort.ToString();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Dispatches on the button's position in the toolbar, which follows the AddRange order in
		/// InitializeComponent: 0 searches, 1 closes, 2 opens AddForm, 3 flips the criteria pane
		/// and 4 prints the current data set.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (toolBar1.Buttons.IndexOf(e.Button)) {
				case 0:
					SearchCriteria();
					break;
				case 1: Close();
					break;
				case 2: //to Add Form
					// AddForm gets the active form's name, this window's geometry and the store
					// settings, and this form then hides.
					string myForm = ActiveForm.Name;
					AddForm myDetailForm = new AddForm(myForm,this.Top,this.Height,this.Left,this.Width, LocalSave, configFileName);
					myDetailForm.Owner = this;
					myDetailForm.Show();
					this.Visible = false;
					this.Hide();
					break;
				case 3:
					if(!CriteriaExpanded) ToggleCriteriaSize(true);
					else ToggleCriteriaSize(false);
					break;
				case 4:
					PrintForm myForm2 = new PrintForm( ds);
					myForm2.Show();
					break;
			}
		}

		private void dataGrid_Click(object sender, System.EventArgs e)
		{
			ClickedGrid = true;
		}

		/// <summary>
		/// Runs once after each grid click: keeps the section column at width zero, repaints, and
		/// gives any spare grid width to the date column. With a grid 700 wide and columns of 54,
		/// 198, 297 and 74, the sum is 623, so the date column grows by 77 to 151; when the columns
		/// already fill the grid nothing changes.
		/// </summary>
		private void dataGrid_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			if (ClickedGrid)
			{
				ClickedGrid = false;
				TCSection.Width =0;
				dataGrid.Invalidate();
				dataGrid.Refresh();
				this.Refresh();

				int viewDetail_width = TCViewDetails.Width;
				int issue_width = TCIssue.Width;
				int response_width = TCResponse.Width;
				int date_width = TCDate.Width;
				TCViewDetails.Width = viewDetail_width;
				TCIssue.Width = issue_width;
				TCResponse.Width = response_width;
				TCDate.Width = date_width;
				int totalWidth = viewDetail_width+issue_width+response_width+date_width;
				if (dataGrid.Width > totalWidth)
				{
					int diffWidth = dataGrid.Width-totalWidth;
					date_width = date_width + diffWidth;
					TCDate.Width = date_width;
				}

			}
		}

		/// <summary>
		/// Copies every hit of the current search to the other store, one row at a time, then
		/// closes the form. Each row's id is read from hidden column 5. In local mode the item is
		/// read from the exchange file and inserted on the server; otherwise it is read from the
		/// server and written to the exchange file.
		/// </summary>
		private void ExchangeButton_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
		    String rowIdent;
			string catString = "";
			string subCatString = "";
			string resString = "";
			string datMod = ""; 
			string Id = ""; 
			string title = "";
			string keyWords = ""; 
		    ArrayList items = new ArrayList();
		    for(int i=0;i<rowCount;i++)
		    {
				rowIdent = dataGrid[i,5].ToString();
				if(LocalSave)
				{
					kb.xmlInterface localKb = NewXmlInterface();
					items = localKb.GetItemData(ExchangeXMLName, rowIdent);
				}
				else
				{
					string configFileName = this.configFileName;
					kb.DB myConnection = new kb.DB(configFileName);
					// The id is parsed as an integer before it is put into the SQL, so only a
					// number is placed in the query.
					DataTable dt = myConnection.RunQuery("select category, title, response, keywords, dateModified, reference itemid "
						+"from kb..kb_items where itemid = "+Convert.ToInt32(rowIdent).ToString(System.Globalization.CultureInfo.InvariantCulture));
					items.Clear();
					foreach (DataRow row in dt.Rows)
					{
						foreach (DataColumn col in dt.Columns)
							items.Add(row[col].ToString());
					}
				}
				// For the server query the positions are 0 category, 1 title, 2 response, 3
				// keywords, 4 date and 5 reference, whatever the variable names say. When a row
				// gives fewer than two values, the strings keep their values from the previous
				// row.
				if (items.Count>1)
				{						
					subCatString = items[0].ToString(); 
					catString = items[1].ToString(); 
					resString = items[2].ToString(); 
					keyWords = items[3].ToString(); 
					datMod = items[4].ToString(); 
					Id = items[5].ToString(); 
				}
				if (LocalSave)
				{
					// The insert puts position 1 into title and position 0 into category, stamps
					// datemodified with the server's GetDate() and stores the source reference.
					string myInsertScript ="insert into kb..kb_items (title, response, keywords, reference, category, datemodified) values ('"
						+SqlEscape(catString)+"', '"+SqlEscape(resString)+"', '"+SqlEscape(keyWords)+"', '"+SqlEscape(Id)+"', '"+SqlEscape(subCatString)+"', GetDate())";
				
					kb.DB myConnection = new kb.DB(configFileName);
					myConnection.RunScript(myInsertScript);
				}
				else
				{
					System.Data.DataSet ds = new DataSet("xmlds");
					kb.xmlInterface localKb = NewXmlInterface();
					localKb.WriteXmlDomHome(ExchangeXMLName, catString, resString, keyWords, subCatString, Id);
				}
	
		    }
			this.Cursor = Cursors.Default;
			Close();	
		}

		/// <summary>
		/// Rebuilds the subcategory list for the chosen category. A category without subcategories
		/// hides the box and its label, and SearchCriteria then drops the subcategory filter
		/// because it checks the box's visibility.
		/// </summary>
		private void CategoryComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ArrayList items = new ArrayList();
			items = GetSubCategories(CategoryComboBox.SelectedValue.ToString());
			if(items.Count>0)
			{
				// " All..." is added unless the first entry already is it; choosing it means no
				// subcategory filter.
				if (items[0].ToString()!=" All...") items.Add(" All...");
				items.Sort();
				SubCategoryComboBox.Visible = true;
				SubCategoryLabel.Visible = true;
				SubCategoryComboBox.DataSource = items;
			}
			else
			{
				SubCategoryComboBox.Visible = false;
				SubCategoryLabel.Visible = false;
			}
		}

		/// <summary>
		/// Collects the non-empty category values and skips a value equal to the one added last, so
		/// duplicates are removed only when adjacent. Rows (A,x), (A,y), (B,z) give A, B, while
		/// (A,x), (B,y), (A,z) give A, B, A.
		/// </summary>
		private ArrayList GetCategories()
		{
			ArrayList items = new ArrayList();
			string columnName;
			string item;
			string prevItem = "";
			foreach (DataRow row in CategoriesAndSubCategories.Rows)
			{
				foreach (DataColumn col in CategoriesAndSubCategories.Columns)
				{
					columnName = col.ToString();
					item = row[col].ToString();
					if (item!="" && columnName == "category" && prevItem!=item)
					{
						items.Add(item);
						prevItem = item;
					}
				}
			}
			return items;
		}

		/// <summary>
		/// Walks the rows and columns in order with a flag, so the category column must come before
		/// the subcategory column. A category cell equal to the chosen one turns collecting on, a
		/// different non-empty category turns it off, and an empty one leaves the flag as it was.
		/// With rows (A,x), ("",y), (B,z), choosing A yields x and y.
		/// </summary>
		private ArrayList GetSubCategories(string category)
		{
			string columnName;
			string item="";
			bool collectSubCategory = false;
			ArrayList items = new ArrayList();
			foreach (DataRow row in CategoriesAndSubCategories.Rows)
			{
				foreach (DataColumn col in CategoriesAndSubCategories.Columns)
				{
					columnName = col.ToString();
					item = row[col].ToString();
					if (columnName == "category" && item == category) collectSubCategory = true;
					if (columnName == "category" && item != category && item != "") collectSubCategory = false;
					if (item!="" && columnName == "subcategory" && collectSubCategory)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}

		/// <summary>
		/// The check box decides whether dates apply; changing either picker refreshes the hidden
		/// text boxes, so they match the pickers while it is ticked.
		/// </summary>
		private void dateCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			setDatePicker(dateCheckBox.Checked);
		}

		private void dateTimePicker1_ValueChanged(object sender, System.EventArgs e)
		{
			setDatePicker(dateCheckBox.Checked);
		}

		private void dateTimePicker2_ValueChanged(object sender, System.EventArgs e)
		{
			setDatePicker(dateCheckBox.Checked);
		}

		private void dataGrid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int currentRow = dataGrid.CurrentCell.RowNumber;
			int currentCol = dataGrid.CurrentCell.ColumnNumber;
		}
		/// <summary>
		/// Rebuilds articleIdList from hidden column 5 for the first rowCount rows.
		/// </summary>
		private void getGridArray()
		{
			articleIdList.Clear();
			for (int ij=0;ij<rowCount;ij++)
			{
				articleIdList.Add(Convert.ToInt32(dataGrid[ij,5]));
			}
		}
		/// <summary>
		/// Rebuilt on every paint, so the id list follows the grid's order after a column sort.
		/// </summary>
		private void dataGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			getGridArray();

		}
	// end class
	}
// end namespace
}
