/*
 * Serves a UITableView from cells that are already built. Sections holds the rows of each section,
 * SectionNames holds the header and footer titles, and CustomRowHeight overrides heights for
 * single cells. Section count comes from SectionNames while row counts come from Sections, so both
 * lists need matching length and order. Cells are returned as stored, not dequeued.
 */
using System;
using Foundation;
using System.Collections.Generic;
using UIKit;

namespace MonoTouch.Design
{
	public class DesignTableViewSource : UITableViewSource
	{
		//
		// Items must be initialized
		//
		public List<List<UITableViewCell>> Sections { get; set; }
		
		public List<Tuple <string, string>> SectionNames { get; private set; }
		
		/// <summary>
		/// Keyed by cell instance; a cell with no entry uses the table's RowHeight.
		/// </summary>
		public Dictionary<UITableViewCell, float> CustomRowHeight { get; private set; }

		public DesignTableViewSource ()
		{
			SectionNames = new List <Tuple <string, string>> ();
			Sections = new List<List<UITableViewCell>> ();
			CustomRowHeight = new Dictionary<UITableViewCell, float> ();
		}
		
		public override nint RowsInSection (UITableView tableview, nint section)
		{
			return Sections [(int)section].Count;
		}
		
		public override nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
		{
			float size;
			var cell = Sections [(int)indexPath.Section][(int)indexPath.Row];
			if (CustomRowHeight.TryGetValue (cell, out size))
				return size;
			
			return tableView.RowHeight;
		}
		
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			return Sections [(int)indexPath.Section][(int)indexPath.Row];
		}
		
		/// <summary>
		/// Counts SectionNames, not Sections.
		/// </summary>
		public override nint NumberOfSections (UITableView tableView)
		{
			return SectionNames.Count;
		}
		
		public override string TitleForHeader (UITableView tableView, nint section)
		{
			return SectionNames [(int)section].Item1;
		}
		
		public override string TitleForFooter (UITableView tableView, nint section)
		{
			return SectionNames [(int)section].Item2;
		}
	}
}
