using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Collections;

namespace kb
{
	/// <summary>
	/// Prints the rows of a search result, to the default printer or to a text file. Each row is
	/// written as one "column: value" line per column, with an empty line after the row.
	/// </summary>
	public class print
	{
		#region Private Instance Variables

		private ArrayList printLines;
		private int printLineIndex;
		private Font printFont;

		#endregion

		#region Constructors

		public print()
		{
		}

		#endregion

		#region Public Instance Methods

		// writes the rows of the data set's first table to the named file
		public void PrintDataSetToFile(DataSet ds, string fileName)
		{
			StreamWriter writer = new StreamWriter(fileName, false);
			foreach (string line in GetLines(ds))
				writer.WriteLine(line);
			writer.Close();
		}

		// prints the rows of the data set's first table on the default printer
		public void printDataSet(DataSet ds)
		{
			printLines = GetLines(ds);
			printLineIndex = 0;
			printFont = new Font("Arial", 10);

			PrintDocument printDocument = new PrintDocument();
			printDocument.DocumentName = "infoBox";
			printDocument.PrintPage += new PrintPageEventHandler(this.printDocument_PrintPage);
			printDocument.Print();
			printFont.Dispose();
		}

		#endregion

		#region Private Methods

		private ArrayList GetLines(DataSet ds)
		{
			ArrayList lines = new ArrayList();
			DataTable table = ds.Tables[0];

			foreach (DataRow row in table.Rows)
			{
				foreach (DataColumn column in table.Columns)
					lines.Add(column.ColumnName + ": " + row[column].ToString());
				lines.Add("");
			}
			return lines;
		}

		// draws as many lines as fit on the page, and asks for another page while lines are left
		private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			float lineHeight = printFont.GetHeight(e.Graphics);
			float y = e.MarginBounds.Top;

			while (printLineIndex < printLines.Count && y + lineHeight <= e.MarginBounds.Bottom)
			{
				e.Graphics.DrawString(printLines[printLineIndex].ToString(), printFont, Brushes.Black, e.MarginBounds.Left, y);
				y += lineHeight;
				printLineIndex++;
			}
			e.HasMorePages = printLineIndex < printLines.Count;
		}

		#endregion
	}
}
