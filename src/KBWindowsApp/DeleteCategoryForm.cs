/*
 * Lists the knowledge-base categories and deletes the chosen one, either from a SQL table or from
 * an XML file, depending on a local-save flag. The flag and file name come from the Config
 * variable list in the parameterless constructor and again on each delete, but the other
 * constructor receives them as arguments. After a delete, RefreshWindow reloads and sorts the
 * categories and rebinds the list box. Resize keeps both buttons against the right edge and
 * stretches the list box. Disposing the form opens a new MainForm with the same bounds.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace KBWindowsApp
{
	public class DeleteCategoryForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox CategoryListBox;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button ExitButton;
		private bool LocalSave;
		private string configFileName;
		private System.Windows.Forms.Label CategoryLabel;
		private System.ComponentModel.Container components = null;

		public DeleteCategoryForm()
		{
			InitializeComponent();
			
			Config myConfig = new Config();

			ArrayList strConfigVars = new ArrayList();
			strConfigVars = myConfig.GetVariables();

			// Entry 0 of the config list is parsed as the local-save flag and entry 1 as the file
			// name; Convert.ToBoolean throws a FormatException unless entry 0 reads as true or
			// false.
			LocalSave = Convert.ToBoolean(strConfigVars[0].ToString());
			configFileName = strConfigVars[1].ToString();

			ArrayList soConfigVars = new ArrayList();

			if(!LocalSave)
			{
				// Read categories from DB
				DataTable categories = new DataTable();
				string query = "select distinct category from kb..kb_items";
				kb.DB mydb = new kb.DB(configFileName);
				categories = mydb.RunQuery(query);
				
				foreach(DataRow myRow in categories.Rows)
				{
					// The query returns a single column, so this adds one category string per row.
					foreach(DataColumn myColumn in categories.Columns)
					{
						soConfigVars.Add(myRow[myColumn].ToString());
					}
				}
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				soConfigVars = xmlin.GetXmlSections(configFileName);
			}
			// sorted before it is bound: the list box is not told of a later change
			soConfigVars.Sort();
			CategoryListBox.DataSource = soConfigVars;

		}
		/// <summary>
		/// Takes the previous window's bounds and the save settings from the caller instead of
		/// reading Config, so the form opens where the last one was.
		/// </summary>
		public DeleteCategoryForm(int oldTop, int oldHeight, int oldLeft, int oldWidth, bool sl, string configFileName)
		{
			InitializeComponent();
			//Define form location
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ClientSize = new System.Drawing.Size(oldWidth,oldHeight);
			this.Top = oldTop;
			this.Left = oldLeft;
			// Width and Height set the outer size after ClientSize, so the outer window ends up at
			// exactly oldWidth by oldHeight.
			this.Width = oldWidth;
			this.Height = oldHeight;
		

			ArrayList soConfigVars = new ArrayList();
			this.LocalSave = sl;
			this.LocalSave = sl;
			this.configFileName = configFileName;
			if(!LocalSave)
			{
				// Read categories from DB
				DataTable categories = new DataTable();
				string query = "select distinct category from kb..kb_items";
				kb.DB mydb = new kb.DB(configFileName);
				categories = mydb.RunQuery(query);
				
				foreach(DataRow myRow in categories.Rows)
				{
					foreach(DataColumn myColumn in categories.Columns)
					{
						soConfigVars.Add(myRow[myColumn].ToString());
					}
				}
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				soConfigVars = xmlin.GetXmlSections(configFileName);
			}
			CategoryListBox.DataSource = soConfigVars;
		}
		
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
			// Runs after base disposal, so closing this form brings up a fresh main window that is
			// shown first and then moved to this form's position and size.
			MainForm myMainForm = new MainForm();
			myMainForm.Show();
			myMainForm.Top = this.Top;
			myMainForm.Height = this.Height;
			myMainForm.Left = this.Left;
			myMainForm.Width = this.Width;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DeleteCategoryForm));
			this.CategoryLabel = new System.Windows.Forms.Label();
			this.CategoryListBox = new System.Windows.Forms.ListBox();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// CategoryLabel
			// 
			this.CategoryLabel.BackColor = System.Drawing.Color.Transparent;
			this.CategoryLabel.Location = new System.Drawing.Point(16, 16);
			this.CategoryLabel.Name = "CategoryLabel";
			this.CategoryLabel.Size = new System.Drawing.Size(64, 16);
			this.CategoryLabel.TabIndex = 0;
			this.CategoryLabel.Text = "Category";
			// 
			// CategoryListBox
			// 
			this.CategoryListBox.BackColor = System.Drawing.Color.White;
			this.CategoryListBox.Location = new System.Drawing.Point(16, 48);
			this.CategoryListBox.Name = "CategoryListBox";
			this.CategoryListBox.Size = new System.Drawing.Size(352, 277);
			this.CategoryListBox.TabIndex = 1;
			// 
			// DeleteButton
			// 
			this.DeleteButton.BackColor = System.Drawing.SystemColors.Control;
			this.DeleteButton.Location = new System.Drawing.Point(376, 48);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new System.Drawing.Size(72, 32);
			this.DeleteButton.TabIndex = 2;
			this.DeleteButton.Text = "&Delete";
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// ExitButton
			// 
			this.ExitButton.BackColor = System.Drawing.SystemColors.Control;
			this.ExitButton.Location = new System.Drawing.Point(376, 104);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(72, 32);
			this.ExitButton.TabIndex = 3;
			this.ExitButton.Text = "E&xit";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// DeleteCategoryForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(464, 333);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.DeleteButton);
			this.Controls.Add(this.CategoryListBox);
			this.Controls.Add(this.CategoryLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DeleteCategoryForm";
			this.Text = "infoBox Delete Category";
			this.Resize += new System.EventHandler(this.DeleteCategoryForm_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		// close form
		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void DeleteButton_Click(object sender, System.EventArgs e)
		{
			// With nothing selected the click does nothing.
			if(CategoryListBox.SelectedItem == null)
			{
				return;
			}
			string strCategory = CategoryListBox.SelectedItem.ToString();
			Config myConfig = new Config();

			ArrayList strConfigVars = new ArrayList();
			strConfigVars = myConfig.GetVariables();
			
			// Re-reads the settings, so a delete follows the current config even if a constructor
			// was given other values.
			LocalSave = Convert.ToBoolean(strConfigVars[0].ToString());
			configFileName = strConfigVars[1].ToString();
		
			if(!LocalSave)
			{
				DataTable Items = new DataTable();
				// Doubling quotes keeps the name inside the SQL literal: O'Neil becomes 'O''Neil'.
				string queryString = "delete from kb..kb_items where category = '" + strCategory.Replace("'", "''") + "'";
				kb.DB mydb = new kb.DB(configFileName);
				Items = mydb.RunQuery(queryString);
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				xmlin.deleteCategory(configFileName,strCategory);
			}
			RefreshWindow();
		}
		private void RefreshWindow()
		{
	
			ArrayList soConfigVars = new ArrayList();
			
			// LocalSave is the value last set by a constructor or a delete; the database branch
			// reads the file name from Config into a local that hides the field, while the XML
			// branch uses the field.
			if(!LocalSave)
			{
				Config myConfig = new Config();
				ArrayList strConfigVars = new ArrayList();
				strConfigVars = myConfig.GetVariables();
				
				string configFileName = strConfigVars[1].ToString();
				kb.DB mydb = new kb.DB(configFileName);
				DataTable categories = new DataTable();
				categories = mydb.RunQuery("select distinct category from kb..kb_items");

				foreach(DataRow myRow in categories.Rows)
				{
					foreach(DataColumn myColumn in categories.Columns)
					{
						soConfigVars.Add(myRow[myColumn].ToString());
					}
				}
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				
				soConfigVars = xmlin.GetXmlSections(configFileName);
			}
			// Sorting before binding gives the list box the final order.
			soConfigVars.Sort();
			CategoryListBox.DataSource = soConfigVars;
		}
		#endregion

		#region Event Handlers
		private void DeleteCategoryForm_Resize(object sender, System.EventArgs e)
		{
			int oldTop = this.Top;
			int oldHeight = this.Height;
			int oldLeft = this.Left;
			int oldWidth = this.Width;
			// Leaves 50 pixels of the window height below the list box.
			int changeHeight = -50;
			
			//Resize Buttons
			//--Delete Button
			DeleteButton.Left = oldWidth - DeleteButton.Width - 10;

			//--Close Button
			ExitButton.Left = oldWidth - ExitButton.Width - 10;

			//Resize List Box
			int LBTop = DeleteButton.Top;
			int LBLeft = CategoryLabel.Left;
			int LBHeight = oldHeight - LBTop + changeHeight;
			// Reduces to DeleteButton.Left - LBLeft - 20; at width 464 the button sits at 464 - 72
			// - 10 = 382 and the list box is 382 - 16 - 20 = 346 wide.
			int LBWidth = oldWidth - (oldWidth - DeleteButton.Left) - LBLeft - 20;

			CategoryListBox.Top = LBTop;
			CategoryListBox.Left = LBLeft;
			CategoryListBox.Height = LBHeight;
			CategoryListBox.Width = LBWidth;
		}
		#endregion
	}
}
