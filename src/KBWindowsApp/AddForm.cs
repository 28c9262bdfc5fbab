/*
 * Collects one new article and stores it either through kb.xmlInterface in the local file or as a
 * row of kb..kb_items through kb.DB, depending on the flag the opener passes in. The constructor
 * fills the category list. Save validates and writes, and a successful save clears the fields and
 * reloads the list so that a new category can be picked next time. The window opens over its
 * opener's position and size, and when disposed it hands that geometry back and shows the opener
 * again.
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
	/// <summary>
	/// Adds an article under an existing or a new category, and an optional subcategory. Issue
	/// and category are required.
	/// </summary>
	public class AddForm : System.Windows.Forms.Form
	{
		#region Variables and Constructor

		private System.Windows.Forms.Label IssueLabel;
		private System.Windows.Forms.TextBox IssueTextBox;
		private System.Windows.Forms.Label DetailsLabel;
		private System.Windows.Forms.TextBox DetailsTextBox;
		private System.Windows.Forms.Label KeywordsLabel;
		private System.Windows.Forms.TextBox KeywordsTextBox;
		private System.Windows.Forms.Label ReferenceLabel;
		private System.Windows.Forms.TextBox ReferenceTextBox;
		private System.Windows.Forms.Label CategoryLabel;
		private System.Windows.Forms.ComboBox CategoryComboBox;
		private System.Windows.Forms.Label NewCategoryLabel;
		private System.Windows.Forms.TextBox NewCategoryTextBox;
		private System.Windows.Forms.Label SubCategoryLabel;
		private System.Windows.Forms.TextBox SubCategoryTextBox;
		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.Button ExitButton;
		private System.Windows.Forms.Label MsgLabel;
		/// <summary>
		/// True stores in the local XML file and false in the database; configFileName is the file
		/// path in the first case and is passed to kb.DB in the second.
		/// </summary>
		private bool LocalSave;
		private string configFileName;
		private System.ComponentModel.Container components = null;

		public AddForm(string originalFormName, int oldTop, int oldHeight, int oldLeft, int oldWidth, bool sl, string cName)
		{
			InitializeComponent();
			// Manual placement stops the default start position from replacing the Top and Left
			// set below, so the form lies exactly over the window it replaces.
			StartPosition = FormStartPosition.Manual;
			ClientSize = new System.Drawing.Size(oldWidth, oldHeight);
			this.Top = oldTop;
			this.Left = oldLeft;
			this.Width = oldWidth;
			this.Height = oldHeight;

			LocalSave = sl;
			configFileName = cName;
			LoadCategories();
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Gives the window back to its opener, at this window's position and size.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The opener sets Owner and hides itself before Show, so this is what brings it back;
			// without an owner the window just closes.
			if (Owner != null)
			{
				Owner.Show();
				Owner.Top = this.Top;
				Owner.Height = this.Height;
				Owner.Left = this.Left;
				Owner.Width = this.Width;
				Owner.Activate();
			}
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
			this.IssueLabel = new System.Windows.Forms.Label();
			this.IssueTextBox = new System.Windows.Forms.TextBox();
			this.DetailsLabel = new System.Windows.Forms.Label();
			this.DetailsTextBox = new System.Windows.Forms.TextBox();
			this.KeywordsLabel = new System.Windows.Forms.Label();
			this.KeywordsTextBox = new System.Windows.Forms.TextBox();
			this.ReferenceLabel = new System.Windows.Forms.Label();
			this.ReferenceTextBox = new System.Windows.Forms.TextBox();
			this.CategoryLabel = new System.Windows.Forms.Label();
			this.CategoryComboBox = new System.Windows.Forms.ComboBox();
			this.NewCategoryLabel = new System.Windows.Forms.Label();
			this.NewCategoryTextBox = new System.Windows.Forms.TextBox();
			this.SubCategoryLabel = new System.Windows.Forms.Label();
			this.SubCategoryTextBox = new System.Windows.Forms.TextBox();
			this.SaveButton = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.MsgLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// IssueLabel
			// 
			this.IssueLabel.Location = new System.Drawing.Point(16, 16);
			this.IssueLabel.Name = "IssueLabel";
			this.IssueLabel.Size = new System.Drawing.Size(72, 16);
			this.IssueLabel.TabIndex = 0;
			this.IssueLabel.Text = "Issue";
			// 
			// IssueTextBox
			// 
			this.IssueTextBox.Location = new System.Drawing.Point(96, 16);
			this.IssueTextBox.Name = "IssueTextBox";
			this.IssueTextBox.Size = new System.Drawing.Size(496, 20);
			this.IssueTextBox.TabIndex = 1;
			this.IssueTextBox.Text = "";
			// 
			// DetailsLabel
			// 
			this.DetailsLabel.Location = new System.Drawing.Point(16, 48);
			this.DetailsLabel.Name = "DetailsLabel";
			this.DetailsLabel.Size = new System.Drawing.Size(72, 16);
			this.DetailsLabel.TabIndex = 2;
			this.DetailsLabel.Text = "Details";
			// 
			// DetailsTextBox
			// 
			this.DetailsTextBox.Location = new System.Drawing.Point(96, 48);
			this.DetailsTextBox.Multiline = true;
			this.DetailsTextBox.Name = "DetailsTextBox";
			this.DetailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.DetailsTextBox.Size = new System.Drawing.Size(496, 128);
			this.DetailsTextBox.TabIndex = 3;
			this.DetailsTextBox.Text = "";
			// 
			// KeywordsLabel
			// 
			this.KeywordsLabel.Location = new System.Drawing.Point(16, 192);
			this.KeywordsLabel.Name = "KeywordsLabel";
			this.KeywordsLabel.Size = new System.Drawing.Size(72, 16);
			this.KeywordsLabel.TabIndex = 4;
			this.KeywordsLabel.Text = "Keywords";
			// 
			// KeywordsTextBox
			// 
			this.KeywordsTextBox.Location = new System.Drawing.Point(96, 192);
			this.KeywordsTextBox.Name = "KeywordsTextBox";
			this.KeywordsTextBox.Size = new System.Drawing.Size(496, 20);
			this.KeywordsTextBox.TabIndex = 5;
			this.KeywordsTextBox.Text = "";
			// 
			// ReferenceLabel
			// 
			this.ReferenceLabel.Location = new System.Drawing.Point(16, 224);
			this.ReferenceLabel.Name = "ReferenceLabel";
			this.ReferenceLabel.Size = new System.Drawing.Size(72, 16);
			this.ReferenceLabel.TabIndex = 6;
			this.ReferenceLabel.Text = "Reference";
			// 
			// ReferenceTextBox
			// 
			this.ReferenceTextBox.Location = new System.Drawing.Point(96, 224);
			this.ReferenceTextBox.Name = "ReferenceTextBox";
			this.ReferenceTextBox.Size = new System.Drawing.Size(496, 20);
			this.ReferenceTextBox.TabIndex = 7;
			this.ReferenceTextBox.Text = "";
			// 
			// CategoryLabel
			// 
			this.CategoryLabel.Location = new System.Drawing.Point(16, 264);
			this.CategoryLabel.Name = "CategoryLabel";
			this.CategoryLabel.Size = new System.Drawing.Size(72, 16);
			this.CategoryLabel.TabIndex = 8;
			this.CategoryLabel.Text = "Category";
			// 
			// CategoryComboBox
			// 
			this.CategoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CategoryComboBox.Location = new System.Drawing.Point(96, 264);
			this.CategoryComboBox.MaxDropDownItems = 30;
			this.CategoryComboBox.Name = "CategoryComboBox";
			this.CategoryComboBox.Size = new System.Drawing.Size(224, 21);
			this.CategoryComboBox.TabIndex = 9;
			// 
			// NewCategoryLabel
			// 
			this.NewCategoryLabel.Location = new System.Drawing.Point(336, 264);
			this.NewCategoryLabel.Name = "NewCategoryLabel";
			this.NewCategoryLabel.Size = new System.Drawing.Size(80, 16);
			this.NewCategoryLabel.TabIndex = 10;
			this.NewCategoryLabel.Text = "or new";
			// 
			// NewCategoryTextBox
			// 
			this.NewCategoryTextBox.Location = new System.Drawing.Point(416, 264);
			this.NewCategoryTextBox.Name = "NewCategoryTextBox";
			this.NewCategoryTextBox.Size = new System.Drawing.Size(176, 20);
			this.NewCategoryTextBox.TabIndex = 11;
			this.NewCategoryTextBox.Text = "";
			// 
			// SubCategoryLabel
			// 
			this.SubCategoryLabel.Location = new System.Drawing.Point(16, 304);
			this.SubCategoryLabel.Name = "SubCategoryLabel";
			this.SubCategoryLabel.Size = new System.Drawing.Size(72, 16);
			this.SubCategoryLabel.TabIndex = 12;
			this.SubCategoryLabel.Text = "SubCategory";
			// 
			// SubCategoryTextBox
			// 
			this.SubCategoryTextBox.Location = new System.Drawing.Point(96, 304);
			this.SubCategoryTextBox.Name = "SubCategoryTextBox";
			this.SubCategoryTextBox.Size = new System.Drawing.Size(224, 20);
			this.SubCategoryTextBox.TabIndex = 13;
			this.SubCategoryTextBox.Text = "";
			// 
			// SaveButton
			// 
			this.SaveButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.SaveButton.ForeColor = System.Drawing.Color.Navy;
			this.SaveButton.Location = new System.Drawing.Point(96, 352);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new System.Drawing.Size(72, 24);
			this.SaveButton.TabIndex = 14;
			this.SaveButton.Text = "&Save";
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// ExitButton
			// 
			this.ExitButton.Location = new System.Drawing.Point(192, 352);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(72, 24);
			this.ExitButton.TabIndex = 15;
			this.ExitButton.Text = "E&xit";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// MsgLabel
			// 
			this.MsgLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.MsgLabel.Location = new System.Drawing.Point(288, 352);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(304, 32);
			this.MsgLabel.TabIndex = 16;
			// 
			// AddForm
			// 
			this.AcceptButton = this.SaveButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(624, 461);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.SubCategoryTextBox);
			this.Controls.Add(this.SubCategoryLabel);
			this.Controls.Add(this.NewCategoryTextBox);
			this.Controls.Add(this.NewCategoryLabel);
			this.Controls.Add(this.CategoryComboBox);
			this.Controls.Add(this.CategoryLabel);
			this.Controls.Add(this.ReferenceTextBox);
			this.Controls.Add(this.ReferenceLabel);
			this.Controls.Add(this.KeywordsTextBox);
			this.Controls.Add(this.KeywordsLabel);
			this.Controls.Add(this.DetailsTextBox);
			this.Controls.Add(this.DetailsLabel);
			this.Controls.Add(this.IssueTextBox);
			this.Controls.Add(this.IssueLabel);
			this.Name = "AddForm";
			this.Text = "infoBox Add Article";
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		// the message of the save is shown; an empty one means the article was added
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			string msg;

			// Issue is checked first in both modes; the category rule is then left to reInsertNode
			// locally and to InsertItem for the database.
			if (IssueTextBox.Text == "")
				msg = "Enter an Issue";
			else if (LocalSave)
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				msg = xmlin.reInsertNode(configFileName, CategoryComboBox.Text, NewCategoryTextBox.Text, IssueTextBox.Text,
					DetailsTextBox.Text, KeywordsTextBox.Text, ReferenceTextBox.Text, SubCategoryTextBox.Text);
			}
			else
				msg = InsertItem();

			// On failure the fields are kept so the user can correct them and save again.
			if (msg == "")
			{
				msg = "Article added";
				IssueTextBox.Text = "";
				DetailsTextBox.Text = "";
				KeywordsTextBox.Text = "";
				ReferenceTextBox.Text = "";
				NewCategoryTextBox.Text = "";
				SubCategoryTextBox.Text = "";
				// Reloading picks up a category created by this save.
				LoadCategories();
			}
			MsgLabel.Text = msg;
		}

		#endregion

		#region Private Methods

		// the existing categories, after an empty entry that leaves the choice to the new name
		private void LoadCategories()
		{
			ArrayList items = new ArrayList();
			if (!LocalSave)
			{
				kb.DB myConnection = new kb.DB(configFileName);
				DataTable table = myConnection.RunQuery("select distinct category from kb..kb_items");
				foreach (DataRow row in table.Rows)
					items.Add(row[0].ToString());
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				items = xmlin.GetSections(configFileName);
			}
			// Sorting before inserting the blank keeps it at the top, where binding selects it, so
			// CategoryComboBox.Text starts empty and the new-category box is used unless a
			// category is picked.
			items.Sort();
			items.Insert(0, "");
			CategoryComboBox.DataSource = items;
		}

		// The database form of reInsertNode: the selected category is preferred to the new name,
		// and one of them is required.
		private string InsertItem()
		{
			// Example: with the blank entry selected and "Printers" typed as the new name,
			// category becomes "Printers"; with both empty nothing is written.
			string category = CategoryComboBox.Text;
			if (category == "")
				category = NewCategoryTextBox.Text;
			if (category == "")
				return "Enter New section name or Select an Area";

			kb.DB myConnection = new kb.DB(configFileName);
			// Values go in as parameters, and the server's GetDate() sets dateModified.
			myConnection.RunQuery("insert into kb..kb_items (title, response, keywords, reference, category, subcategory, dateModified) " +
				"values (@title, @response, @keywords, @reference, @category, @subcategory, GetDate())",
				new SqlParameter("@title", IssueTextBox.Text),
				new SqlParameter("@response", DetailsTextBox.Text),
				new SqlParameter("@keywords", KeywordsTextBox.Text),
				new SqlParameter("@reference", ReferenceTextBox.Text),
				new SqlParameter("@category", category),
				new SqlParameter("@subcategory", SubCategoryTextBox.Text));
			myConnection.CloseConnection();
			return "";
		}

		#endregion
	}
}
