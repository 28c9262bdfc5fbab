/*
 * Lets the user choose whether data is kept in a local folder or in a SQL Server database, and
 * saves that choice through Config. Both constructors read the saved configuration to preset the
 * radio buttons, the location box and SQLServerName. A database choice needs a server name, taken
 * from the saved configuration or verified with Apply Server. Ok then creates the KB database and
 * its two tables if they are missing, and saves the server only after that succeeds. A local
 * choice needs an existing folder, and Ok saves that folder with "\infoBox.xml" appended.
 * Disposing the form shows its Owner again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;

using kb;

namespace KBWindowsApp
{
	/// <summary>
	/// Summary description for OptionsForm.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		#region Variables and 2 Constructors for Local form
		
        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton LocalRadioButton;
		private System.Windows.Forms.RadioButton DatabaseRadioButton;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button ExitButton;
		private System.Windows.Forms.TextBox serverTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button checkServerButton;
		private System.Windows.Forms.Label MsgLabel;
		private bool EnableDBMenu;
		private System.Windows.Forms.Label UsingSQLLabel;
		private System.Windows.Forms.Label ServerDescriptionLabel;
		private System.Windows.Forms.TextBox locationTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Server that Ok builds the KB database on. It stays empty until the saved configuration
		/// names a server or Apply Server verifies one, and Ok refuses database mode while it is
		/// empty.
		/// </summary>
		private string SQLServerName;
		private System.ComponentModel.Container components = null;

		#region constructor1
        
        //constructor to check if SQL or Local is selected
        public OptionsForm()
		{
			
            //
			// Required for Windows Form Designer support
            //
			
            InitializeComponent();
			
            // Reset before the configuration is read, so a local configuration leaves
            // SQLServerName empty.
            SQLServerName = "";
			bool parameterBool;
			string parameterString;

			Config ConfigObj = new Config();
			ArrayList DataStoreArray = new ArrayList();

			// GetVariables is read by position: entry 0 is the text of the local flag and entry 1
			// is a file path or a server name. Convert.ToBoolean accepts only "True" or "False"
			// text (any case), so any other entry makes this constructor throw.
			DataStoreArray = ConfigObj.GetVariables();
			parameterBool = System.Convert.ToBoolean( DataStoreArray[0].ToString() );
			parameterString = DataStoreArray[1].ToString();
			
            //if value is true, then Local file was the last choice, disable DB menu and save button
            if( parameterBool )
			{
				LocalRadioButton.Checked = true;
				DatabaseRadioButton.Checked = false;
				EnableDBMenu = false;
				UsingSQLLabel.Visible = false;
				// Strips the file name so the box shows only the folder: "C:\data\infoBox.xml"
				// gives "C:\data". The test is > 0, so a match at index 0 leaves the text whole.
				if( parameterString.LastIndexOf("\\infoBox.xml")>0 )
				{
					locationTextBox.Text = parameterString.Substring(0, parameterString.LastIndexOf("\\infoBox.xml") );
				}
				else
					locationTextBox.Text = parameterString;
			}
			else
			{
				LocalRadioButton.Checked = false;
				DatabaseRadioButton.Checked = true;
				EnableDBMenu = true;
				UsingSQLLabel.Visible = true;
				UsingSQLLabel.Text = "Connected Server: " + parameterString;
				// In database mode, a stored value ending in \infoBox.xml fills the folder box and
				// leaves SQLServerName empty. Any other value is taken as the server name.
				if( parameterString.LastIndexOf("\\infoBox.xml")>0 )
				{
					locationTextBox.Text = parameterString.Substring(0, parameterString.LastIndexOf("\\infoBox.xml") );
				}
				else
                    SQLServerName = parameterString;
            }
        }

		// constructor with parameters
		public OptionsForm(bool configSaveLocally, string configlocalFileName)
		{
			// Unlike the first constructor, the mode comes from configSaveLocally, but the path or
			// server still comes from configuration entry 1. configlocalFileName is used only in
			// local mode when that entry lacks the \infoBox.xml suffix. Every exception, including
			// one from InitializeComponent, is swallowed.
			try
			{
				InitializeComponent();
				
				SQLServerName = "";
				Config ConfigObj = new Config();
				ArrayList DataStoreArray = new ArrayList();
				DataStoreArray = ConfigObj.GetVariables();
				
	
				string parameterString = DataStoreArray[1].ToString();
				if( configSaveLocally )
				{
					LocalRadioButton.Checked = true;
					DatabaseRadioButton.Checked = false;
					EnableDBMenu = false;
					UsingSQLLabel.Visible = false;
					if( parameterString.LastIndexOf("\\infoBox.xml") > 0 )
					{
						locationTextBox.Text = parameterString.Substring(0, parameterString.LastIndexOf("\\infoBox.xml") );
					}
					else
						locationTextBox.Text = configlocalFileName;
				}
				else
				{
					LocalRadioButton.Checked = false;
					DatabaseRadioButton.Checked = true;
					EnableDBMenu = true;
					UsingSQLLabel.Visible = true;
					UsingSQLLabel.Text = "Connected Server: " + parameterString;
					if( parameterString.LastIndexOf("\\infoBox.xml")>0 )
					{
						locationTextBox.Text = parameterString.Substring(0, parameterString.LastIndexOf("\\infoBox.xml") );
					}
					else
						SQLServerName = parameterString;
				}
			}
			catch
			{}
		}
		#endregion
		#endregion

		#region  Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owner.Show() runs on every dispose, so the form must have been given an Owner, or
			// this throws a NullReferenceException.
			Owner.Show();
			if( disposing )
			{
				if(components != null)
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OptionsForm));
			this.label1 = new System.Windows.Forms.Label();
			this.LocalRadioButton = new System.Windows.Forms.RadioButton();
			this.DatabaseRadioButton = new System.Windows.Forms.RadioButton();
			this.OkButton = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.checkServerButton = new System.Windows.Forms.Button();
			this.MsgLabel = new System.Windows.Forms.Label();
			this.UsingSQLLabel = new System.Windows.Forms.Label();
			this.ServerDescriptionLabel = new System.Windows.Forms.Label();
			this.locationTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.browseButton = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Save data to Local file or to a Database?";
			// 
			// LocalRadioButton
			// 
			this.LocalRadioButton.BackColor = System.Drawing.Color.Transparent;
			this.LocalRadioButton.Location = new System.Drawing.Point(32, 40);
			this.LocalRadioButton.Name = "LocalRadioButton";
			this.LocalRadioButton.Size = new System.Drawing.Size(200, 32);
			this.LocalRadioButton.TabIndex = 1;
			this.LocalRadioButton.Text = "Local File";
			// 
			// DatabaseRadioButton
			// 
			this.DatabaseRadioButton.BackColor = System.Drawing.Color.Transparent;
			this.DatabaseRadioButton.Location = new System.Drawing.Point(32, 72);
			this.DatabaseRadioButton.Name = "DatabaseRadioButton";
			this.DatabaseRadioButton.Size = new System.Drawing.Size(200, 24);
			this.DatabaseRadioButton.TabIndex = 2;
			this.DatabaseRadioButton.Text = "Database";
			this.DatabaseRadioButton.CheckedChanged += new System.EventHandler(this.DatabaseRadioButton_CheckedChanged);
			// 
			// OkButton
			// 
			this.OkButton.BackColor = System.Drawing.SystemColors.Control;
			this.OkButton.Location = new System.Drawing.Point(40, 216);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(56, 24);
			this.OkButton.TabIndex = 3;
			this.OkButton.Text = "&Ok";
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// ExitButton
			// 
			this.ExitButton.BackColor = System.Drawing.SystemColors.Control;
			this.ExitButton.Location = new System.Drawing.Point(144, 216);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(64, 24);
			this.ExitButton.TabIndex = 4;
			this.ExitButton.Text = "&Cancel";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// serverTextBox
			// 
			this.serverTextBox.BackColor = System.Drawing.Color.White;
			this.serverTextBox.Location = new System.Drawing.Point(280, 176);
			this.serverTextBox.Name = "serverTextBox";
			this.serverTextBox.Size = new System.Drawing.Size(136, 20);
			this.serverTextBox.TabIndex = 10;
			this.serverTextBox.Text = "";
			this.serverTextBox.Visible = false;
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(280, 152);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.TabIndex = 11;
			this.label4.Text = "Server Name";
			this.label4.Visible = false;
			// 
			// checkServerButton
			// 
			this.checkServerButton.BackColor = System.Drawing.SystemColors.Control;
			this.checkServerButton.Location = new System.Drawing.Point(424, 176);
			this.checkServerButton.Name = "checkServerButton";
			this.checkServerButton.Size = new System.Drawing.Size(80, 24);
			this.checkServerButton.TabIndex = 12;
			this.checkServerButton.Text = "Apply Server";
			this.checkServerButton.Visible = false;
			this.checkServerButton.Click += new System.EventHandler(this.checkServerButton_Click);
			// 
			// MsgLabel
			// 
			this.MsgLabel.BackColor = System.Drawing.Color.Transparent;
			this.MsgLabel.ForeColor = System.Drawing.Color.Red;
			this.MsgLabel.Location = new System.Drawing.Point(280, 80);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(168, 16);
			this.MsgLabel.TabIndex = 13;
			// 
			// UsingSQLLabel
			// 
			this.UsingSQLLabel.BackColor = System.Drawing.Color.Transparent;
			this.UsingSQLLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.UsingSQLLabel.Location = new System.Drawing.Point(280, 8);
			this.UsingSQLLabel.Name = "UsingSQLLabel";
			this.UsingSQLLabel.Size = new System.Drawing.Size(192, 16);
			this.UsingSQLLabel.TabIndex = 14;
			this.UsingSQLLabel.Visible = false;
			// 
			// ServerDescriptionLabel
			// 
			this.ServerDescriptionLabel.BackColor = System.Drawing.Color.Transparent;
			this.ServerDescriptionLabel.Location = new System.Drawing.Point(280, 104);
			this.ServerDescriptionLabel.Name = "ServerDescriptionLabel";
			this.ServerDescriptionLabel.Size = new System.Drawing.Size(240, 40);
			this.ServerDescriptionLabel.TabIndex = 15;
			this.ServerDescriptionLabel.Text = "Enter server name to apply New/Changed server, then click \"Apply Server\" for app" +
				"lication and verification";
			this.ServerDescriptionLabel.Visible = false;
			// 
			// locationTextBox
			// 
			this.locationTextBox.Location = new System.Drawing.Point(272, 56);
			this.locationTextBox.Name = "locationTextBox";
			this.locationTextBox.Size = new System.Drawing.Size(192, 20);
			this.locationTextBox.TabIndex = 16;
			this.locationTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(272, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 17;
			this.label2.Text = "folder location";
			// 
			// browseButton
			// 
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.browseButton.Location = new System.Drawing.Point(472, 56);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(64, 16);
			this.browseButton.TabIndex = 18;
			this.browseButton.Text = "browse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 112);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(208, 40);
			this.label3.TabIndex = 19;
			this.label3.Text = "Choose location to store data. It can be stored in a file (Local File)  or Databas" +
				"e.";
			// 
			// OptionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(576, 269);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.locationTextBox);
			this.Controls.Add(this.serverTextBox);
			this.Controls.Add(this.ServerDescriptionLabel);
			this.Controls.Add(this.UsingSQLLabel);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.checkServerButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.DatabaseRadioButton);
			this.Controls.Add(this.LocalRadioButton);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "OptionsForm";
			this.Text = "infoBox Options";
			this.ResumeLayout(false);

		}
		#endregion

		#region Button and Checkbox events

        // Exit button event
		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
        // Ok button event
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			// flag decides at the end whether the form closes. Each failing check clears it and
			// leaves its reason in MsgLabel.
			bool flag = true;
			Config ConfigObj = new Config();
			
			#region Local File option cheacked
            
            // if local file is to be stored then update configuration file to mark local format is last format used. Validate the local path        
            // location. If fails to validate then display error msg else if path is valid then when OK is pressed close the form. 
			if( LocalRadioButton.Checked )
			{
				EnableDBMenu = false;
				MsgLabel.Visible = false;
				// An empty box fails validateFile, like a missing folder.
				flag = validateFile(locationTextBox.Text);
				if( flag == false )
				{
					MsgLabel.Text = "Invalid Path location";
					MsgLabel.Visible = true;
				}
				else
				{
					// Saves the folder plus \infoBox.xml, the same suffix that the constructors
					// strip off again when they fill the box.
					ConfigObj.SetVariables( true, locationTextBox.Text + "\\infoBox.xml");
					xmlInterface objXmlInterface = new xmlInterface(locationTextBox.Text);
				}
			}
			#endregion 

			#region SQL Server option cheacked
            
            // if SQl option is cheacked the check if its name is valid. If it fails then remain on form and display error msg else close form
            // Since  server should be applied, 'Apply Server' buttons click event wil be fired
            else
			{	//DB
				// A server name read from the saved configuration counts the same as one verified
				// by Apply Server. The name is not checked again here.
				if( SQLServerName!="" )
				{
					EnableDBMenu = true;
				}
				else
				{
					flag = false;
					MsgLabel.Visible = true;
					MsgLabel.Text = "SQL server name is not valid";
				}
			}
			#endregion 

			#region Create DB with Item and Users table IF this 'KB' DB does not already exist

            // executes script to check existence of database 'KB' and creates 'KB' and tables 'KB_items', 'KB_Users' if not already existing           
            // The server is stored only once database KB and its tables are there.
            if( LocalRadioButton.Checked == false && flag )
			{
				string fName = "";
				string sqlScript = "";
				
                // the file name is confgured such that it retains the path of the DB file where master mdf is located, then creates a name for 'KB.mdf'.
                // The actual DB creation is carried out by a script to check if database exists and puts its path as the KB.mdf file.
                try
				{
					// The KB data file is placed beside master's data file. For example, master's
					// filename "C:\SQL\Data\master.mdf" becomes "C:\SQL\Data\kb.mdf".
					DB dbObj = new DB( SQLServerName );
					fName = dbObj.RunScalarQuery("select filename from sysfiles where name = 'master'");
					fName = fName.Replace("master.mdf", "kb.mdf");
					fName = fName.Trim();
					
					// Single quotes are doubled and the path is wrapped in quotes so it can be
					// used as a T-SQL string literal inside CREATE DATABASE.
					fName = "'" + fName.Replace("'", "''") + "'";
					// Creates the database only if no database named KB exists yet, with SIZE 10,
					// MAXSIZE 50 and FILEGROWTH 15%. An existing KB database is left as it is.
					sqlScript = "use master " + 		
						"if not exists (select * from dbo.sysdatabases where name = 'KB') " +
						"BEGIN " +
						"CREATE DATABASE KB " +
						"ON " +
						"PRIMARY " +
						"( " +
						"FILENAME = " + fName + "," +
						" NAME = KB_dat," +
						" SIZE = 10, " +
						" MAXSIZE = 50," +
						" FILEGROWTH = 15% ) " +
						"END";

					// The three scripts run one after another through the same DB object. The
					// table scripts come after the database script because they need the KB
					// database to exist.
					dbObj.RunScript( sqlScript );
					sqlScript = "use KB " +						
						"if not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[kb_users]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) " +
						"BEGIN" +
						" CREATE TABLE [dbo].[kb_users] (" +
						"UserId nvarchar(50)," +
						" UserPwd nvarchar(60)," +
						" Role int" +
						") ON [PRIMARY]" +
						" END";

					dbObj.RunScript( sqlScript );
					sqlScript = "if not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[kb_items]') and OBJECTPROPERTY(id, N'IsUserTable') = 1) " +
						"BEGIN" +
						" CREATE TABLE [dbo].[kb_items] (" +
						"itemid [int] IDENTITY (1, 1) NOT NULL," +
						" title nvarchar(500)," +
						" response nvarchar(2048)," +
						" keywords nvarchar(300)," +
						" reference nvarchar(300)," +
						" category nvarchar(300)," +
						" subcategory nvarchar(300)," +
						" dateModified datetime" +
						" ) ON [PRIMARY]" +
						" END";
					dbObj.RunScript( sqlScript );
					// Runs only after all three scripts have succeeded. Any exception jumps to the
					// catch, so the configuration keeps its old value.
					ConfigObj.SetVariables( false, SQLServerName );
					
					Close();
				}
				catch (Exception ex)
				{
					// the form stays open and tells why
					flag = false;
					// The exception text is shown as is, so the user sees the error reported by
					// the server or the DB class.
					MsgLabel.Visible = true;
					MsgLabel.Text = ex.Message;
				}
			}
			#endregion

			// if flag==true then close the form           
            if (flag)
                Close();
		}
		#region databaseRadioButton_CheckedChanged
        
        // event to display and show controls for database
        private void DatabaseRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs whenever this button's checked state changes, including when Local is chosen
			// and this button is cleared. Leaving database mode hides the server controls and
			// clears UsingSQLLabel, but SQLServerName keeps its value, so switching back still has
			// a server for Ok.
			if( DatabaseRadioButton.Checked )
			{
				ServerDescriptionLabel.Visible = true;
				label4.Visible = true;
				serverTextBox.Visible = true;
				checkServerButton.Visible = true;
				MsgLabel.Text = "";
				MsgLabel.Visible = false;
			}
			else
			{
				ServerDescriptionLabel.Visible = false;
				label4.Visible = false;
				serverTextBox.Visible = false;
				checkServerButton.Visible = false;
				MsgLabel.Visible = false;
				UsingSQLLabel.Visible = false;
				UsingSQLLabel.Text = "";				
			}
		}
		#endregion

		#region Check Server

		/// <summary>
		/// Verifies the typed server by asking it for its list of databases. Only a non-empty list
		/// makes that name the SQLServerName used by Ok. A failing check leaves any earlier
		/// SQLServerName in place and only shows the message.
		/// </summary>
		private void checkServerButton_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			DB dbObj = new DB( serverTextBox.Text);
			ArrayList returnedlist = dbObj.GetDatabases();
			if( returnedlist.Count > 0 )
			{
				SQLServerName = serverTextBox.Text;
				UsingSQLLabel.Text = "Using server " ;
				UsingSQLLabel.Text += SQLServerName;
				UsingSQLLabel.Visible = true;
			}
			else
			{
				MsgLabel.Visible = true;
				UsingSQLLabel.Visible = false;
				MsgLabel.Text = "SQL Server not found";
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		#endregion
		#region Browse
		private void browseButton_Click(object sender, System.EventArgs e)
		{
			// Cancelling leaves the box as it was.
			if( folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				locationTextBox.Text = folderBrowserDialog1.SelectedPath.ToString();
		}
		#endregion
		#region Validate File
		/// <summary>
		/// True for an existing folder; false for an empty path, a missing folder or any
		/// exception.
		/// </summary>
		private bool validateFile( string pathName)
		{
			bool flag = true;
			try
			{
				// Directory.Exists returns false instead of throwing for an empty or invalid path.
				// The catch covers any other exception.
				if( !System.IO.Directory.Exists( pathName ) )
					flag = false;
			}
			catch
			{
				flag=false;
			}
			return flag;
		}
		#endregion 
		#endregion
	}
}
