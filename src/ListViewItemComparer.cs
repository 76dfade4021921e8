/*
 * Compares ListView rows by the text of one column, or of several columns in turn, parsing the
 * text by the type given for that column. The direction comes from a per-column flag when the
 * array covers the column, otherwise from a single descending flag. Rows that are null, lack the
 * column or fail to parse compare as equal.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor 
{
	public class ListViewItemComparer : IComparer
	{
		/// <summary>
		/// Column used when cols is null; the first constructor leaves it at 0.
		/// </summary>
		private int col;
		private int[] cols;
		private Type[] columnTypeArr;
		private bool[] sortDescendingArr;
		private bool sortDescending;

		public ListViewItemComparer(Type[] columnTypeArr, bool[] sortDescendingArr) 
		{
			this.columnTypeArr = columnTypeArr;
			this.sortDescendingArr = sortDescendingArr;
			col = 0;
			cols = null;
		}

		public ListViewItemComparer(Type[] columnTypeArr, bool[] sortDescendingArr, int column) 
		{
			this.columnTypeArr = columnTypeArr;
			this.sortDescendingArr = sortDescendingArr;
			col=column;
			cols = null;
		}

		/// <summary>
		/// Only this constructor sets sortDescending; the others leave it false and set the
		/// direction of each column from their per-column arrays.
		/// </summary>
		public ListViewItemComparer(Type[] columnTypeArr, bool sortDescending, int column) 
		{
			this.columnTypeArr = columnTypeArr;
			this.sortDescending=sortDescending;
			col=column;
			cols = null;
		}


		/// <summary>
		/// No single column is set here; Compare walks cols in order.
		/// </summary>
		public ListViewItemComparer(Type[] columnTypeArr, bool[] sortDescendingArr, int[] columns)
		{
			this.columnTypeArr = columnTypeArr;
			this.sortDescendingArr = sortDescendingArr;
			cols = columns;		
		}

		private int CompareByColumn(object x, object y, int signVal, int col)
		{
			ListViewItem itemX = (ListViewItem)x;
			ListViewItem itemY = (ListViewItem)y;
			// A flag for this column overrides the sign passed in. For example,
			// sortDescendingArr[2] true makes column 2 descend whatever sortDescending says.
			if (sortDescendingArr != null && col < sortDescendingArr.Length)
			{
				signVal = sortDescendingArr[col] ? -1 : 1;
			}
			if (itemX == null)
			{
				return 0; //treat items that don't exist to be equal
			}

			if (itemY == null)
			{
				return 0; //treat items that don't exist to be equal
			}
			
			if (col >= itemX.SubItems.Count)
			{
				return 0; //treat items that don't exist to be equal
			}

			if (col >= itemY.SubItems.Count)
			{
				return 0;  //treat items that don't exist to be equal
			}

			try 
			{
				// Without column types, the comparison uses plain text order and does not apply
				// signVal.
				if (columnTypeArr == null) 
				{
					return String.Compare(itemX.SubItems[col].Text, itemY.SubItems[col].Text);
				}

				if (columnTypeArr[col] == typeof(string))
				{ 
					return  signVal * String.Compare(itemX.SubItems[col].Text, itemY.SubItems[col].Text);
				}

				if (columnTypeArr[col] == typeof(double)) 
				{
					// Empty text becomes -1e10, so blank cells sort below ordinary values. Text
					// that does not parse throws, and the catch returns 0.
					double a = -10000000000.0;
					if (itemX.SubItems[col].Text != "") 
					{
						a = Double.Parse(itemX.SubItems[col].Text);
					}

					double b = -10000000000.0;
					if (itemY.SubItems[col].Text != "") 
					{
						b = Double.Parse(itemY.SubItems[col].Text);
					}

					if (a > b)
					{
						return signVal; 
					}
				
					if (a == b) 
					{
						return 0;
					}

					return -signVal;
				}

				if (columnTypeArr[col] == typeof(int))
				{
					// Blank or non-numeric text throws here, so such rows compare as equal.
					int a = Int32.Parse(itemX.SubItems[col].Text);
					int b = Int32.Parse(itemY.SubItems[col].Text);
					if (a > b) 
					{
						return signVal; 
					}
									
					if (a == b) 
					{
						return 0;
					}

					return -signVal;
				}
							
				if (columnTypeArr[col] == typeof(DateTime))
				{
					DateTime a = DateTime.Parse(itemX.SubItems[col].Text); 
					DateTime b = DateTime.Parse(itemY.SubItems[col].Text); 
					return signVal * DateTime.Compare(a, b);
				}

				return signVal * String.Compare(itemX.SubItems[col].Text, itemY.SubItems[col].Text);
			} 
			catch 
			{
				return 0;
			}
		}

		public int Compare(object x, object y) 
		{		
			int signVal;
			try 
			{
				if (sortDescending)
				{
					signVal = -1;
				}                                    
				else 
				{                      
					signVal = 1;
				}
			} 
			catch 
			{
			
				signVal = 1;
			}
			
			// For example, cols {1,0} compares column 1 first and falls back to column 0 only on a
			// tie. If every column ties, the result is 0.
			if (cols != null)
			{
				int comp = 0;
				for (int i=0; i<cols.Length; i++) 
				{
					comp = CompareByColumn(x, y, signVal, cols[i]);
					if (comp != 0) 
					{
						return comp;
					}
				}
			
				return comp;

			}

			return CompareByColumn(x, y, signVal, col);		
		}

	}
}
