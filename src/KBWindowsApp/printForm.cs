/*
 * Prints the dataset passed in by the caller, or writes it to a file, in summary or detail form.
 * Pressing Print first swaps ds for a detail dataset if Details is chosen, then checks the path,
 * then hands ds to the print class. The detail dataset comes from the database, one query per row
 * id, when the configuration says database mode; otherwise xmlInterface.ConvertDataSets produces
 * it.
 */
using System;
using System.Drawing;
using System.ComponentModel;


using kb;

// PrintForm Class to print a particular item in the knowledgeBase

namespace KBWindowsApp
{
	/// <summary>
	/// Summary description for PrintForm.
	/// </summary>
	public class PrintForm : System.Windows.Forms.Form
	{

        #region Variable and Constructor
        private System.Windows.Forms.Button PrintButton;
		private System.Windows.Forms.Button ExitButton;
		private System.Windows.Forms.RadioButton SummaryRadioButton;
		private System.Windows.Forms.RadioButton DetailsRadioButton;

        //create an instance of printDocument to print internally
		private System.Drawing.Printing.PrintDocument printDocument1;
		private System.Drawing.Font printFont;
		private System.Windows.Forms.CheckBox WriteToFileBox;
		private System.Windows.Forms.TextBox FileNameTextBox;
		private System.Windows.Forms.Label FileNamelabel;
		private System.Windows.Forms.Label MsgLabel;
		/// <summary>
		/// The dataset to print. The parameterless constructor leaves it null.
		/// </summary>
		private System.Data.DataSet ds;		
		
		private System.ComponentModel.Container components = null;

        //default constructor
		public PrintForm()
		{
			//
			// Required for Windows Form Designer support
            //
			InitializeComponent();
		}

        //overloaded constructor for dataset that contains information to be printed from main form
		public PrintForm( System.Data.DataSet dset)
		{
			InitializeComponent();
			ds = new System.Data.DataSet();
			ds = dset;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PrintForm));
			this.SummaryRadioButton = new System.Windows.Forms.RadioButton();
			this.DetailsRadioButton = new System.Windows.Forms.RadioButton();
			this.PrintButton = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.printDocument1 = new System.Drawing.Printing.PrintDocument();
			this.WriteToFileBox = new System.Windows.Forms.CheckBox();
			this.FileNameTextBox = new System.Windows.Forms.TextBox();
			this.FileNamelabel = new System.Windows.Forms.Label();
			this.MsgLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// SummaryRadioButton
			// 
			this.SummaryRadioButton.BackColor = System.Drawing.Color.Transparent;
			this.SummaryRadioButton.Location = new System.Drawing.Point(16, 24);
			this.SummaryRadioButton.Name = "SummaryRadioButton";
			this.SummaryRadioButton.Size = new System.Drawing.Size(192, 32);
            this.SummaryRadioButton.TabIndex = 2;
			this.SummaryRadioButton.Text = "Print &Summary";
			// 
			// DetailsRadioButton
			// 
			this.DetailsRadioButton.BackColor = System.Drawing.Color.Transparent;
			this.DetailsRadioButton.Location = new System.Drawing.Point(16, 80);
			this.DetailsRadioButton.Name = "DetailsRadioButton";
			this.DetailsRadioButton.Size = new System.Drawing.Size(168, 24);
            this.DetailsRadioButton.TabIndex = 3;
			this.DetailsRadioButton.Text = "Print &Details";
			// 
			// PrintButton
			// 
			this.PrintButton.BackColor = System.Drawing.SystemColors.Control;
			this.PrintButton.Location = new System.Drawing.Point(168, 216);
			this.PrintButton.Name = "PrintButton";
			this.PrintButton.Size = new System.Drawing.Size(72, 24);
            this.PrintButton.TabIndex = 4;
			this.PrintButton.Text = "&Print";
			this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
			// 
			// ExitButton
			// 
			this.ExitButton.BackColor = System.Drawing.SystemColors.Control;
			this.ExitButton.Location = new System.Drawing.Point(56, 216);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(80, 24);
            this.ExitButton.TabIndex = 5;
			this.ExitButton.Text = "E&xit";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// WriteToFileBox
			// 
			this.WriteToFileBox.BackColor = System.Drawing.Color.Transparent;
			this.WriteToFileBox.Location = new System.Drawing.Point(24, 120);
			this.WriteToFileBox.Name = "WriteToFileBox";
			this.WriteToFileBox.Size = new System.Drawing.Size(88, 16);
            this.WriteToFileBox.TabIndex = 6;
			this.WriteToFileBox.Text = "&Write to file";
			this.WriteToFileBox.CheckedChanged += new System.EventHandler(this.WriteToFileBox_CheckedChanged);
			// 
			// FileNameTextBox
			// 
			this.FileNameTextBox.AcceptsTab = true;
			this.FileNameTextBox.BackColor = System.Drawing.Color.White;
			this.FileNameTextBox.Location = new System.Drawing.Point(24, 168);
			this.FileNameTextBox.Name = "FileNameTextBox";
			this.FileNameTextBox.Size = new System.Drawing.Size(184, 20);
			this.FileNameTextBox.TabIndex = 7;
			this.FileNameTextBox.Text = "";
			this.FileNameTextBox.Visible = false;
			// 
			// FileNamelabel
			// 
			this.FileNamelabel.BackColor = System.Drawing.Color.Transparent;
			this.FileNamelabel.Location = new System.Drawing.Point(24, 144);
			this.FileNamelabel.Name = "FileNamelabel";
			this.FileNamelabel.Size = new System.Drawing.Size(72, 16);
			this.FileNamelabel.TabIndex = 8;
			this.FileNamelabel.Text = "File Name";
			this.FileNamelabel.Visible = false;
			// 
			// MsgLabel
			// 
			this.MsgLabel.BackColor = System.Drawing.Color.Transparent;
			this.MsgLabel.ForeColor = System.Drawing.Color.Red;
			this.MsgLabel.Location = new System.Drawing.Point(24, 192);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(184, 16);
			this.MsgLabel.TabIndex = 9;
			this.MsgLabel.Text = "";
			// 
			// PrintForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.FileNamelabel);
			this.Controls.Add(this.FileNameTextBox);
			this.Controls.Add(this.WriteToFileBox);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.PrintButton);
			this.Controls.Add(this.DetailsRadioButton);
			this.Controls.Add(this.SummaryRadioButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PrintForm";
			this.Text = "infoBox Print Page";
			this.ResumeLayout(false);

		}
		#endregion

        #region Button and Checkbox events

        //Exit button event
		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        //Print button event      
		private void PrintButton_Click(object sender, System.EventArgs e)
		{
			// ds is replaced, not copied, before the path check, so the detail set stays in ds
			// even if validation then fails.
			if( DetailsRadioButton.Checked )
				ds = GetDetailDataSet();

			//if filename is valid then create an instance of print and pass dataset to print fucntion            
			if( ValidateFilename() )
			{
				print objectPrint = new print();
				if( WriteToFileBox.Checked )
					objectPrint.PrintDataSetToFile( ds, FileNameTextBox.Text );
				else
					objectPrint.printDataSet(ds);
			}
			else
			{
				// the form stays open and tells why nothing was written
				MsgLabel.Text = "Invalid Path location";
				return;
			}

            //close print page
			Close();
		}

		private void WriteToFileBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if( WriteToFileBox.Checked )
			{
				FileNameTextBox.Visible = true;
				FileNamelabel.Visible = true;
			}
			else
			{
				FileNameTextBox.Visible = false;
				FileNamelabel.Visible = false;
			}
		}

        #endregion


        #region Validation and parse functions

        //validates if the folder of the file exists
		private bool ValidateFilename()
		{
			bool flag = true;
			string inString = null;
			
			try
			{
				inString = FileNameTextBox.Text;
				int length = inString.Length;
				// Searches back from the end of the text: "C:\out\items.txt" gives the folder
				// "C:\out". A name with no backslash fails only when writing to a file, because
				// the else branch below sets flag back to true for printing.
				int pos = inString.LastIndexOf("\\", length );
				if( pos < 0 )
					flag = false ;
				else
					inString = inString.Substring(0, pos);

				if( WriteToFileBox.Checked )
				{
					System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo( inString );
					if( !dirInfo.Exists ) 
						flag=false;
				}
				else
					flag = true;
			}
			catch
			{
				flag = false;
			}
			
			return flag;
		}
		
        //uses xmlInterfce to parse infromation in dataset and create new datavview of dataset wiht proper columns
		private System.Data.DataSet GetDetailDataSet()
		{
			System.Data.DataSet dSet = new System.Data.DataSet();
			// Configuration entry 0 holds the local flag and entry 1 holds the server name in
			// database mode.
			System.Collections.ArrayList CfgVars = new Config().GetVariables();

			// in database mode the full articles are read by itemid, in the order of the results
			if (!Convert.ToBoolean(CfgVars[0].ToString()))
			{
				DB myConnection = new DB(CfgVars[1].ToString());
				System.Data.DataTable dtLocal = dSet.Tables.Add("xmlDT");
				// Runs one parameterized query for each result row, keyed on that row's id column.
				// Each result is merged into the xmlDT table, so the rows follow the order of the
				// results.
				foreach (System.Data.DataRow row in ds.Tables[0].Rows)
					dtLocal.Merge(myConnection.RunQuery("select title 'Issue', response 'Response' from kb..kb_items where itemid = @itemid",
						new System.Data.SqlClient.SqlParameter("@itemid", Convert.ToInt32(row["id"]))));
				myConnection.CloseConnection();
				return dSet;
			}
			// In local mode, the detail form is built by xmlInterface from the summary dataset.
			xmlInterface interf = new xmlInterface();
			dSet = interf.ConvertDataSets( ds);
			return dSet;
		}
        #endregion
      			
    }
}
