/*
 * A heading row that groups list items: it has a transparent cell, hidden info text and a 3-unit
 * bottom margin, and it reports itself as a section heading.
 */
using System;
using Xamarin.Forms;

namespace evbeRo.Items
{
	public class Section:DisplayItem
	{
		public Section():base(DisplayItemType.Section)
		{
			mImageName = "";
			TransparentBackground = true;
		}

		public override bool InfoTextVisible { get { return false; } }
		public override String CellColor { get { return "Transparent"; } }
		public override Thickness ItemCellMargin { get { return new Thickness (0, 0, 0, 3); } }
        public override bool ItemIsSectionHeading { get { return true; } }
	}
}
