/*
 * Starts the program and routes the user to the other windows, passing each the storage mode and
 * path that ReadConfig reads from Config every time they are needed. Search and Add get this
 * window as Owner and hide it until they are disposed, and Storage Options runs modally. Delete
 * Category and the data exchange hide this window and open a fresh main window when they close.
 * The Tools menu enables exchange only in database mode and device sync only in local mode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace KBWindowsApp
{
	/// <summary>
	/// The main window: opens the search, the add form and the tools. Each window it opens takes
	/// its position and size, and closing it ends the program.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Variables and Constructor

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem FileMenuItem;
		private System.Windows.Forms.MenuItem ExitMenuItem;
		private System.Windows.Forms.MenuItem ToolsMenuItem;
		private System.Windows.Forms.MenuItem StorageOptionsMenuItem;
		private System.Windows.Forms.MenuItem DeleteCategoryMenuItem;
		private System.Windows.Forms.MenuItem ExchangeDataMenuItem;
		private System.Windows.Forms.MenuItem LocalToDatabaseMenuItem;
		private System.Windows.Forms.MenuItem DatabaseToLocalMenuItem;
		private System.Windows.Forms.MenuItem SyncMenuItem;
		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.Label StorageLabel;
		private System.Windows.Forms.Button SearchButton;
		private System.Windows.Forms.Button AddButton;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Mode and path as last read by ReadConfig; Storage Options can change the configuration
		/// and leave them stale, hence the repeated re-reads.
		/// </summary>
		private bool LocalSave;
		private string configFileName;
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Read here so the storage label is filled before the window first shows.
			ReadConfig();
		}

		#endregion

		#region Main

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		#endregion

		#region Dispose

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

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.FileMenuItem = new System.Windows.Forms.MenuItem();
			this.ExitMenuItem = new System.Windows.Forms.MenuItem();
			this.ToolsMenuItem = new System.Windows.Forms.MenuItem();
			this.StorageOptionsMenuItem = new System.Windows.Forms.MenuItem();
			this.DeleteCategoryMenuItem = new System.Windows.Forms.MenuItem();
			this.ExchangeDataMenuItem = new System.Windows.Forms.MenuItem();
			this.LocalToDatabaseMenuItem = new System.Windows.Forms.MenuItem();
			this.DatabaseToLocalMenuItem = new System.Windows.Forms.MenuItem();
			this.SyncMenuItem = new System.Windows.Forms.MenuItem();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.StorageLabel = new System.Windows.Forms.Label();
			this.SearchButton = new System.Windows.Forms.Button();
			this.AddButton = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.FileMenuItem,
																					  this.ToolsMenuItem});
			// 
			// FileMenuItem
			// 
			this.FileMenuItem.Index = 0;
			this.FileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.ExitMenuItem});
			this.FileMenuItem.Text = "&File";
			// 
			// ExitMenuItem
			// 
			this.ExitMenuItem.Index = 0;
			this.ExitMenuItem.Text = "E&xit";
			this.ExitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
			// 
			// ToolsMenuItem
			// 
			this.ToolsMenuItem.Index = 1;
			this.ToolsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.StorageOptionsMenuItem,
																						  this.DeleteCategoryMenuItem,
																						  this.ExchangeDataMenuItem,
																						  this.SyncMenuItem});
			this.ToolsMenuItem.Text = "&Tools";
			this.ToolsMenuItem.Popup += new System.EventHandler(this.ToolsMenuItem_Popup);
			// 
			// StorageOptionsMenuItem
			// 
			this.StorageOptionsMenuItem.Index = 0;
			this.StorageOptionsMenuItem.Text = "&Storage Options";
			this.StorageOptionsMenuItem.Click += new System.EventHandler(this.StorageOptionsMenuItem_Click);
			// 
			// DeleteCategoryMenuItem
			// 
			this.DeleteCategoryMenuItem.Index = 1;
			this.DeleteCategoryMenuItem.Text = "&Delete Category";
			this.DeleteCategoryMenuItem.Click += new System.EventHandler(this.DeleteCategoryMenuItem_Click);
			// 
			// ExchangeDataMenuItem
			// 
			this.ExchangeDataMenuItem.Index = 2;
			this.ExchangeDataMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.LocalToDatabaseMenuItem,
																								 this.DatabaseToLocalMenuItem});
			this.ExchangeDataMenuItem.Text = "&Exchange Data";
			// 
			// LocalToDatabaseMenuItem
			// 
			this.LocalToDatabaseMenuItem.Index = 0;
			this.LocalToDatabaseMenuItem.Text = "&Local File to Database";
			this.LocalToDatabaseMenuItem.Click += new System.EventHandler(this.LocalToDatabaseMenuItem_Click);
			// 
			// DatabaseToLocalMenuItem
			// 
			this.DatabaseToLocalMenuItem.Index = 1;
			this.DatabaseToLocalMenuItem.Text = "&Database to Local File";
			this.DatabaseToLocalMenuItem.Click += new System.EventHandler(this.DatabaseToLocalMenuItem_Click);
			// 
			// SyncMenuItem
			// 
			this.SyncMenuItem.Index = 3;
			this.SyncMenuItem.Text = "S&ync to Device";
			this.SyncMenuItem.Click += new System.EventHandler(this.SyncMenuItem_Click);
			// 
			// TitleLabel
			// 
			this.TitleLabel.BackColor = System.Drawing.Color.Transparent;
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TitleLabel.Location = new System.Drawing.Point(32, 24);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size(360, 32);
			this.TitleLabel.TabIndex = 0;
			this.TitleLabel.Text = "infoBox Knowledge Base";
			// 
			// StorageLabel
			// 
			this.StorageLabel.BackColor = System.Drawing.Color.Transparent;
			this.StorageLabel.Location = new System.Drawing.Point(32, 64);
			this.StorageLabel.Name = "StorageLabel";
			this.StorageLabel.Size = new System.Drawing.Size(560, 16);
			this.StorageLabel.TabIndex = 1;
			// 
			// SearchButton
			// 
			this.SearchButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.SearchButton.ForeColor = System.Drawing.Color.Navy;
			this.SearchButton.Location = new System.Drawing.Point(32, 112);
			this.SearchButton.Name = "SearchButton";
			this.SearchButton.Size = new System.Drawing.Size(120, 32);
			this.SearchButton.TabIndex = 2;
			this.SearchButton.Text = "&Search";
			this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
			// 
			// AddButton
			// 
			this.AddButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.AddButton.ForeColor = System.Drawing.Color.Navy;
			this.AddButton.Location = new System.Drawing.Point(32, 160);
			this.AddButton.Name = "AddButton";
			this.AddButton.Size = new System.Drawing.Size(120, 32);
			this.AddButton.TabIndex = 3;
			this.AddButton.Text = "&Add Articles";
			this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.Description = "Folder of the local knowledge-base file (infoBox.xml)";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(624, 461);
			this.Controls.Add(this.AddButton);
			this.Controls.Add(this.SearchButton);
			this.Controls.Add(this.StorageLabel);
			this.Controls.Add(this.TitleLabel);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "infoBox";
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.ResumeLayout(false);

		}
		#endregion

		#region Button and Menu events

		private void SearchButton_Click(object sender, System.EventArgs e)
		{
			ReadConfig();
			// Re-reading first hands the new window the current mode and path.
			SearchForm mySearchForm = new SearchForm(this.Name, this.Top, this.Height, this.Left, this.Width, LocalSave, configFileName);
			mySearchForm.Owner = this;
			mySearchForm.Show();
			this.Hide();
		}

		private void AddButton_Click(object sender, System.EventArgs e)
		{
			ReadConfig();
			AddForm myAddForm = new AddForm(this.Name, this.Top, this.Height, this.Left, this.Width, LocalSave, configFileName);
			myAddForm.Owner = this;
			myAddForm.Show();
			this.Hide();
		}

		// the options form shows its owner again when it is disposed
		private void StorageOptionsMenuItem_Click(object sender, System.EventArgs e)
		{
			ReadConfig();
			OptionsForm myOptionsForm = new OptionsForm(LocalSave, configFileName);
			myOptionsForm.Owner = this;
			myOptionsForm.ShowDialog();
			// ShowDialog leaves the form undisposed on close, so this call is needed; the
			// ReadConfig that follows applies any change made in the dialog.
			myOptionsForm.Dispose();
			ReadConfig();
		}

		// the delete category form opens a new main window when it is closed
		private void DeleteCategoryMenuItem_Click(object sender, System.EventArgs e)
		{
			ReadConfig();
			DeleteCategoryForm myDeleteForm = new DeleteCategoryForm(this.Top, this.Height, this.Left, this.Width, LocalSave, configFileName);
			myDeleteForm.Show();
			this.Hide();
		}

		private void LocalToDatabaseMenuItem_Click(object sender, System.EventArgs e)
		{
			ExchangeData(true);
		}

		private void DatabaseToLocalMenuItem_Click(object sender, System.EventArgs e)
		{
			ExchangeData(false);
		}

		// copies the knowledge-base file to the same folder under \Program Files on the device
		private void SyncMenuItem_Click(object sender, System.EventArgs e)
		{
			ReadConfig();
			Sync mySync = new Sync();
			string deviceFolder = "\\Program Files\\infoBox";
			// Example: "C:\kb\infoBox.xml" yields "\infoBox.xml" from the last backslash on, so
			// the target is "\Program Files\infoBox\infoBox.xml".
			string deviceFile = deviceFolder + configFileName.Substring(configFileName.LastIndexOf("\\"));

			// The copy is tried only if the device folder check succeeds; either failure gives the
			// same message.
			if (mySync.folderExistsMobile(deviceFolder) && mySync.copyFileToDevice(configFileName, deviceFile))
				MessageBox.Show("The knowledge base was copied to the device", "infoBox Sync");
			else
				MessageBox.Show("The knowledge base could not be copied to the device", "infoBox Sync");
		}

		// exchange needs the database, syncing needs the local file
		private void ToolsMenuItem_Popup(object sender, System.EventArgs e)
		{
			// The config is re-read each time the menu opens, so the enabled items match the
			// current mode.
			ReadConfig();
			ExchangeDataMenuItem.Enabled = !LocalSave;
			SyncMenuItem.Enabled = LocalSave;
		}

		private void ExitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			ReadConfig();
		}

		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			// Application.Run only watches the first main window, and other forms open further
			// ones, so closing any main window ends the whole program.
			Application.Exit();
		}

		#endregion

		#region Private Methods

		// Reads the storage choice again, since Storage Options changes it. In local mode the
		// xmlInterface constructor creates and seeds the knowledge-base file when it is missing.
		private void ReadConfig()
		{
			Config cfg = new Config();
			ArrayList CfgVars = cfg.GetVariables();
			// Entry 0 must read as a boolean string such as "True", and entry 1 is the file path
			// or the server name; the label text below shows which.
			LocalSave = Convert.ToBoolean(CfgVars[0].ToString());
			configFileName = CfgVars[1].ToString();

			if (LocalSave)
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				StorageLabel.Text = "Local file: " + configFileName;
			}
			else
				StorageLabel.Text = "Database server: " + configFileName;
		}

		// the user names the folder of the local knowledge-base file; the exchange search form
		// opens a new main window when it is closed
		private void ExchangeData(bool LocalToDBOption)
		{
			ReadConfig();
			// The first time, the dialog starts in the process's current directory; later it
			// starts at the last chosen folder.
			if (folderBrowserDialog1.SelectedPath == "")
				folderBrowserDialog1.SelectedPath = System.IO.Directory.GetCurrentDirectory();
			if (folderBrowserDialog1.ShowDialog() != DialogResult.OK || folderBrowserDialog1.SelectedPath == "")
				return;

			// The file name is fixed, so the chosen folder must hold or receive infoBox.xml; the
			// flag is true for local file to database.
			SearchForm myExchangeForm = new SearchForm(folderBrowserDialog1.SelectedPath + "\\infoBox.xml", LocalToDBOption, this.Top, this.Height, this.Left, this.Width);
			myExchangeForm.Show();
			this.Hide();
		}

		#endregion
	}
}
