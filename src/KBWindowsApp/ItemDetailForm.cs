/*
 * Shows one article, loaded by numeric id from the database or the local file, and walks the
 * ordered id list it shares with the search form. LoadItem fills the fields and records the
 * category and subcategory as loaded. UpdateButton_Click compares against these to choose between
 * an in-place change and a re-insert under a new id. Update and Delete keep the shared id list in
 * step and set the trigger's flag; Delete then closes the window, whose Dispose shows the owner
 * again at this window's geometry.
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
	/// Shows one article of the search results, with previous and next through the results, and
	/// updates or deletes it. After a change the trigger tells the search form to search again.
	/// </summary>
	public class ItemDetailForm : System.Windows.Forms.Form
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
		private System.Windows.Forms.TextBox CategoryTextBox;
		private System.Windows.Forms.Label SubCategoryLabel;
		private System.Windows.Forms.TextBox SubCategoryTextBox;
		private System.Windows.Forms.Label DateLabel;
		private System.Windows.Forms.Button PreviousButton;
		private System.Windows.Forms.Button NextButton;
		private System.Windows.Forms.Button UpdateButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button ExitButton;
		private System.Windows.Forms.Label MsgLabel;
		/// <summary>
		/// Article id as a string; every use converts it with Convert.ToInt32, so it must hold a
		/// number.
		/// </summary>
		private string ItemId;
		/// <summary>
		/// Category and subcategory as last loaded, not as edited.
		/// </summary>
		private string OriginalCategory;
		private string OriginalSubCategory;
		private RefreshTrigger trig;
		private bool LocalSave;
		/// <summary>
		/// The same ArrayList object the caller holds, so changes made here are seen there. Entries
		/// are boxed ints: IndexOf and Remove are called with Convert.ToInt32(ItemId), and a string
		/// entry would never match.
		/// </summary>
		private ArrayList articleIdList;
		private string configFileName;
		private System.ComponentModel.Container components = null;

		public ItemDetailForm(string originalFormName, string id, int oldTop, int oldHeight, int oldLeft, int oldWidth,
			RefreshTrigger trigger, bool sl, ArrayList idList, string cName)
		{
			InitializeComponent();
			// Manual placement stops the default start position from replacing the position set
			// below.
			StartPosition = FormStartPosition.Manual;
			ClientSize = new System.Drawing.Size(oldWidth, oldHeight);
			this.Top = oldTop;
			this.Left = oldLeft;
			this.Width = oldWidth;
			this.Height = oldHeight;

			ItemId = id;
			trig = trigger;
			LocalSave = sl;
			articleIdList = idList;
			configFileName = cName;
			LoadItem();
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Gives the window back to its owner, at this window's position and size.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.CategoryTextBox = new System.Windows.Forms.TextBox();
			this.SubCategoryLabel = new System.Windows.Forms.Label();
			this.SubCategoryTextBox = new System.Windows.Forms.TextBox();
			this.DateLabel = new System.Windows.Forms.Label();
			this.PreviousButton = new System.Windows.Forms.Button();
			this.NextButton = new System.Windows.Forms.Button();
			this.UpdateButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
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
			// CategoryTextBox
			// 
			this.CategoryTextBox.Location = new System.Drawing.Point(96, 264);
			this.CategoryTextBox.Name = "CategoryTextBox";
			this.CategoryTextBox.Size = new System.Drawing.Size(224, 20);
			this.CategoryTextBox.TabIndex = 9;
			this.CategoryTextBox.Text = "";
			// 
			// SubCategoryLabel
			// 
			this.SubCategoryLabel.Location = new System.Drawing.Point(16, 296);
			this.SubCategoryLabel.Name = "SubCategoryLabel";
			this.SubCategoryLabel.Size = new System.Drawing.Size(72, 16);
			this.SubCategoryLabel.TabIndex = 10;
			this.SubCategoryLabel.Text = "SubCategory";
			// 
			// SubCategoryTextBox
			// 
			this.SubCategoryTextBox.Location = new System.Drawing.Point(96, 296);
			this.SubCategoryTextBox.Name = "SubCategoryTextBox";
			this.SubCategoryTextBox.Size = new System.Drawing.Size(224, 20);
			this.SubCategoryTextBox.TabIndex = 11;
			this.SubCategoryTextBox.Text = "";
			// 
			// DateLabel
			// 
			this.DateLabel.Location = new System.Drawing.Point(336, 264);
			this.DateLabel.Name = "DateLabel";
			this.DateLabel.Size = new System.Drawing.Size(256, 16);
			this.DateLabel.TabIndex = 12;
			// 
			// PreviousButton
			// 
			this.PreviousButton.Location = new System.Drawing.Point(96, 344);
			this.PreviousButton.Name = "PreviousButton";
			this.PreviousButton.Size = new System.Drawing.Size(72, 24);
			this.PreviousButton.TabIndex = 13;
			this.PreviousButton.Text = "< &Previous";
			this.PreviousButton.Click += new System.EventHandler(this.PreviousButton_Click);
			// 
			// NextButton
			// 
			this.NextButton.Location = new System.Drawing.Point(176, 344);
			this.NextButton.Name = "NextButton";
			this.NextButton.Size = new System.Drawing.Size(72, 24);
			this.NextButton.TabIndex = 14;
			this.NextButton.Text = "&Next >";
			this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
			// 
			// UpdateButton
			// 
			this.UpdateButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.UpdateButton.ForeColor = System.Drawing.Color.Navy;
			this.UpdateButton.Location = new System.Drawing.Point(280, 344);
			this.UpdateButton.Name = "UpdateButton";
			this.UpdateButton.Size = new System.Drawing.Size(72, 24);
			this.UpdateButton.TabIndex = 15;
			this.UpdateButton.Text = "&Update";
			this.UpdateButton.Click += new System.EventHandler(this.UpdateButton_Click);
			// 
			// DeleteButton
			// 
			this.DeleteButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.DeleteButton.ForeColor = System.Drawing.Color.Navy;
			this.DeleteButton.Location = new System.Drawing.Point(360, 344);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new System.Drawing.Size(72, 24);
			this.DeleteButton.TabIndex = 16;
			this.DeleteButton.Text = "&Delete";
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// ExitButton
			// 
			this.ExitButton.Location = new System.Drawing.Point(520, 344);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(72, 24);
			this.ExitButton.TabIndex = 17;
			this.ExitButton.Text = "E&xit";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// MsgLabel
			// 
			this.MsgLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.MsgLabel.Location = new System.Drawing.Point(96, 384);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(496, 16);
			this.MsgLabel.TabIndex = 18;
			// 
			// ItemDetailForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(624, 461);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.DeleteButton);
			this.Controls.Add(this.UpdateButton);
			this.Controls.Add(this.NextButton);
			this.Controls.Add(this.PreviousButton);
			this.Controls.Add(this.DateLabel);
			this.Controls.Add(this.SubCategoryTextBox);
			this.Controls.Add(this.SubCategoryLabel);
			this.Controls.Add(this.CategoryTextBox);
			this.Controls.Add(this.CategoryLabel);
			this.Controls.Add(this.ReferenceTextBox);
			this.Controls.Add(this.ReferenceLabel);
			this.Controls.Add(this.KeywordsTextBox);
			this.Controls.Add(this.KeywordsLabel);
			this.Controls.Add(this.DetailsTextBox);
			this.Controls.Add(this.DetailsLabel);
			this.Controls.Add(this.IssueTextBox);
			this.Controls.Add(this.IssueLabel);
			this.Name = "ItemDetailForm";
			this.Text = "infoBox Article Details";
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void PreviousButton_Click(object sender, System.EventArgs e)
		{
			ShowArticle(-1);
		}

		private void NextButton_Click(object sender, System.EventArgs e)
		{
			ShowArticle(1);
		}

		// Within the same category and subcategory the article is changed in place; otherwise it
		// is written under the new ones first and the old one removed after, so it gets a new id.
		private void UpdateButton_Click(object sender, System.EventArgs e)
		{
			string msg = "";

			if (!LocalSave)
			{
				// The database row keeps its itemid even when the category changes, so this branch
				// needs no id bookkeeping.
				kb.DB myConnection = new kb.DB(configFileName);
				myConnection.RunQuery("update kb..kb_items set title = @title, response = @response, keywords = @keywords, reference = @reference, " +
					"category = @category, subcategory = @subcategory, dateModified = GetDate() where itemid = @itemid",
					new SqlParameter("@title", IssueTextBox.Text),
					new SqlParameter("@response", DetailsTextBox.Text),
					new SqlParameter("@keywords", KeywordsTextBox.Text),
					new SqlParameter("@reference", ReferenceTextBox.Text),
					new SqlParameter("@category", CategoryTextBox.Text),
					new SqlParameter("@subcategory", SubCategoryTextBox.Text),
					new SqlParameter("@itemid", Convert.ToInt32(ItemId)));
				myConnection.CloseConnection();
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				if (CategoryTextBox.Text == OriginalCategory && SubCategoryTextBox.Text == OriginalSubCategory)
					xmlin.SameCategoryChangeNodeData(configFileName, ItemId, OriginalCategory, IssueTextBox.Text, DetailsTextBox.Text,
						KeywordsTextBox.Text, ReferenceTextBox.Text, OriginalSubCategory);
				else
				{
					msg = xmlin.reInsertNode(configFileName, CategoryTextBox.Text, "", IssueTextBox.Text, DetailsTextBox.Text,
						KeywordsTextBox.Text, ReferenceTextBox.Text, SubCategoryTextBox.Text);
					if (msg == "")
					{
						// The new id is read before the delete, and ItemId is replaced only after
						// it, because DeleteItem removes the node named by ItemId and
						// OriginalSubCategory.
						string newId = Convert.ToString(xmlin.GetLargestItemId(configFileName));
						DeleteItem(xmlin);
						// Example: in the list [12, 7, 30], old id 7 re-inserted as 45 gives [12,
						// 45, 30], so Previous and Next keep the same place in the results.
						int index = articleIdList.IndexOf(Convert.ToInt32(ItemId));
						if (index >= 0)
							articleIdList[index] = Convert.ToInt32(newId);
						ItemId = newId;
					}
				}
			}

			if (msg == "")
			{
				// LoadItem reloads from storage and resets OriginalCategory and
				// OriginalSubCategory, so a second update compares against the saved values.
				trig.Trigger = true;
				LoadItem();
				msg = "Article updated";
			}
			MsgLabel.Text = msg;
		}

		private void DeleteButton_Click(object sender, System.EventArgs e)
		{
			if (!LocalSave)
			{
				kb.DB myConnection = new kb.DB(configFileName);
				myConnection.RunQuery("delete from kb..kb_items where itemid = @itemid", new SqlParameter("@itemid", Convert.ToInt32(ItemId)));
				myConnection.CloseConnection();
			}
			else
				DeleteItem(new kb.xmlInterface());

			// Removal is by boxed value; the id leaves the shared list before this window closes,
			// so the search form's list no longer offers it.
			articleIdList.Remove(Convert.ToInt32(ItemId));
			trig.Trigger = true;
			Close();
		}

		#endregion

		#region Private Methods

		// an item in a subcategory needs the three-argument form, which also drops the emptied
		// subcategory
		private void DeleteItem(kb.xmlInterface xmlin)
		{
			if (OriginalSubCategory == "")
				xmlin.deleteNode(configFileName, ItemId);
			else
				xmlin.deleteNode(configFileName, OriginalSubCategory, ItemId);
		}

		// moves through the search results by step places
		private void ShowArticle(int step)
		{
			// Example: the list [12, 7, 30] with ItemId "7" gives 1 + step. Step 1 shows 30, step
			// -1 shows 12, and an index outside 0..Count-1 leaves the article unchanged. An id
			// missing from the list gives -1 + step, so Next lands on the first entry.
			int index = articleIdList.IndexOf(Convert.ToInt32(ItemId)) + step;
			if (index >= 0 && index < articleIdList.Count)
			{
				ItemId = articleIdList[index].ToString();
				MsgLabel.Text = "";
				LoadItem();
			}
		}

		// Reads the article as section, question, answer, keywords, date, reference and
		// subcategory, the order of xmlInterface.GetItemData.
		private void LoadItem()
		{
			ArrayList items = new ArrayList();
			if (!LocalSave)
			{
				kb.DB myConnection = new kb.DB(configFileName);
				DataTable table = myConnection.RunQuery("select category, title, response, keywords, dateModified, reference, subcategory " +
					"from kb..kb_items where itemid = @itemid", new SqlParameter("@itemid", Convert.ToInt32(ItemId)));
				// The table is returned already filled, so the connection is closed before its
				// rows are read.
				myConnection.CloseConnection();
				foreach (DataRow row in table.Rows)
				{
					// Each column value of the row becomes one string entry, and a DBNull becomes
					// an empty string.
					foreach (DataColumn col in table.Columns)
						items.Add(row[col].ToString());
				}
			}
			else
			{
				kb.xmlInterface xmlin = new kb.xmlInterface();
				items = xmlin.GetItemData(configFileName, ItemId);
			}
			// Padding to seven lets a shorter local result fill the first fields and blank the
			// rest instead of failing on an index. A result with no entries leaves every field as
			// it was.
			while (items.Count > 0 && items.Count < 7)
				items.Add("");

			if (items.Count > 0)
			{
				CategoryTextBox.Text = items[0].ToString();
				IssueTextBox.Text = items[1].ToString();
				DetailsTextBox.Text = items[2].ToString();
				KeywordsTextBox.Text = items[3].ToString();
				DateLabel.Text = "Last modified " + items[4].ToString();
				ReferenceTextBox.Text = items[5].ToString();
				SubCategoryTextBox.Text = items[6].ToString();
				OriginalCategory = CategoryTextBox.Text;
				OriginalSubCategory = SubCategoryTextBox.Text;
			}
			// Previous is enabled from the second entry on and Next up to the one before last; an
			// id not in the list disables both.
			int index = articleIdList.IndexOf(Convert.ToInt32(ItemId));
			PreviousButton.Enabled = index > 0;
			NextButton.Enabled = index >= 0 && index < articleIdList.Count - 1;
		}

		#endregion
	}
}
