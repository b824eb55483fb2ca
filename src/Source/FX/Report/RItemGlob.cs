/*
 * Builds the property panel for a report item. GetUI appends controls to the given list as a fixed
 * run of expander sections, choosing which to include from the item's runtime type and its picture
 * source flags. Controls bind either to the item's Settings by dotted path or to properties of
 * this class. Those property setters change the item's bound, alignment or table flag and then
 * call Hub.Modified. The navigation buttons at the end move the BHub selection up to the owning
 * report or to a neighbouring item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

public class RItemGlob: Glob
{
	public RItemGlob(RItem item): base(item)
	{
		Item = item;
		Rank = 1;
	}

	/// <summary>
	/// Each GExpander added here is closed by a GEndExpander with the same tag, so a section's
	/// opening and closing tag expressions must be changed together.
	/// </summary>
	public override void GetUI(List<GElement> set)
	{
		//if this is a table row, da UI is available in parent
		if (Item is RITable t && t.SelectedIndex != -1)
			return ;

		bool isTable = Item is RITable;
		set.Add(new GButton(EGTag.Delete, Delete));
		if (isTable)
			set.Add(new GCheckBox(EGTag.FixedHeight, this, nameof(FixedHeight)));
		set.AddM(
				new GExpander(EGTag.Visual)
				,new GPickColor(EGTag.RIBgrdColor, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.BgrdColor		)}")
				,new GPickColor(EGTag.RIStrokeColor, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.StrokeColor		)}")
				,new GPickColor(EGTag.RIFillColor, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.FillColor		)}")
				,new GPickColor(EGTag.RITextColor, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.TextColor		)}")
				,new GTextBox(EGTag.RIStrokeWidth, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.StrokeWidth		)}", 0,6, 0.1)
			);
		// VisibilityChoices computes and caches the paths on first use, and the picker is added
		// only when that list isn't blank.
		if (!VisibilityChoices.IsBlank())
		{
			set.Add(new GChoices(EGTag.RIVisibilityExpr, this, nameof(VisibilityPath), nameof(VisibilityChoices)) {NoGang = true});
		}
		// Picture render options follow the data source flags: DPI only for Pdf output, the
		// No3DPDF box unless the source is Only2D, and viewpoint angles only when it is Only3D.
		if (Item is RIPicture p && p.GetDataSource(p.Path) is IPictureSource ds)
		{
			var f = ds.Flags;
			bool vector = f.HasAny(RIPicture.ERender.Pdf);
			if (vector)
			{
				set.Add(new GTextBox(EGTag.DPI, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.DPI		)}", 72,576, 1));
				if (f.HasNone(RIPicture.ERender.Only2D))
					set.Add(new GCheckBox(EGTag.No3DPDF, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.No3DPDF 	)}"));
				bool is3d = f.HasAny(RIPicture.ERender.Only3D);
				if (is3d)
				{
					set.Add(new GTextBox(EGTag.ViewpointX, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.ViewpointX	)}", -90,90, 1));
					set.Add(new GTextBox(EGTag.ViewpointZ, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.ViewpointZ	)}", -180,180, 1));
				}
			}
		}
		set.AddM(
				new GEndExpander(EGTag.Visual)
				,new GExpander(EGTag.SizePos)
				,new GTextBox(EGTag.RILeft, this, nameof(Left), 0,2_000, 1)
				,new GTextBox(EGTag.RITop, this, nameof(Top), 0,2_000, 1)
				,new GTextBox(EGTag.RIWidth, this, nameof(Width), 10,2_000, 1)
				,new GTextBox(EGTag.RIHeight, this, nameof(Height), 10,2_000, 1)
				,new GEndExpander(EGTag.SizePos)
			);
		// Text styling goes to tables, pictures, code items and fields that aren't QR codes; for
		// tables the section is tagged TableKind instead.
		var isField = Item as RIField;
		if (isField!=null && !isField.IsQRCode 
				|| isTable 
				|| Item is RIPicture 
				|| Item is RICode)
		{
			set.AddM(
					new GExpander(isTable? EGTag.TableKind : EGTag.FontFamily)
					,new GTextBox(EGTag.FontSize, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.FontSize		)}", 1,72, 0.5)
					,new GPickFont(EGTag.FontFamily, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.FontFamily	)}")
					,new GCheckBox(EGTag.Bold, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.Bold			)}")
					,new GCheckBox(EGTag.Italic, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.Italic		)}")
				);
			if ((Item as RIPicture) == null && !isTable)		//pictures are AlignMode.Fill. Table and rows are different
				set.Add(new GChoices(EGTag.HAlignment, this, nameof(Alignment), nameof(Alignments)));
			set.Add(new GEndExpander(isTable? EGTag.TableKind : EGTag.FontFamily));
		}
		// Labels fail the previous test, so their alignment choice is added in this section
		// instead.
		if (Item is RILabel || isTable)
		{
			set.AddM(
					new GExpander(isTable? EGTag.HeaderTextColor : EGTag.FontFamily)
					,new GPickColor(EGTag.HeaderTextColor, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.HeaderTextColor	)}")
					,new GTextBox(EGTag.HeaderFontSize, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.HeaderFontSize		)}", 1,72, 0.5)
					,new GPickFont(EGTag.HeaderFontFamily, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.HeaderFontFamily	)}")
					,new GCheckBox(EGTag.HeaderBold, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.HeaderBold			)}")
					,new GCheckBox(EGTag.HeaderItalic, Item, $"{nameof(RItem.Settings)}.{nameof(RItem.Settings.HeaderItalic		)}")
				);
			if (!isTable)	//table and rows are different
				set.Add(new GChoices(EGTag.HAlignment, this, nameof(Alignment), nameof(Alignments)));
			set.Add(new GEndExpander(isTable? EGTag.HeaderTextColor : EGTag.FontFamily));
		}
		set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.EditReport, EditReport));
		set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.PrevRItem, () => GotoItem(-1)));
		set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.NextRItem, () => GotoItem(+1)));
	}

	/// <summary>
	/// Maps the alignment enum to a 0..2 index into Alignments and back: setting 1 stores 5, and
	/// reading 5 gives (5-1)%3 = 1; likewise 0 and 4, 2 and 6.
	/// </summary>
	private int Alignment { get=>((int)Item.Settings.TextAlignment-1)%3; set {Item.Settings.TextAlignment=(ETextAlign)(value+4); Hub.Modified(Item);} }
	private bool FixedHeight { get => ((RITable)Item).FixedHeight; set{((RITable)Item).FixedHeight = value; Hub.Modified(Item);} }
	static private string[] Alignments { get=>["Left","Center","Right"]; }
	/// <summary>
	/// Moving keeps the size: with XMin 10, setting Left to 25 translates the bound by 15 on X
	/// only.
	/// </summary>
	public double	Left { get=>Item.Bound .XMin; set {Item.Bound = Item.Bound .Translated(value - Left,0); Hub.Modified(Item);} }
	public double	Top { get=>Item.Bound .YMin; set {Item.Bound = Item.Bound .Translated(0, value - Top); Hub.Modified(Item);} }
	/// <summary>
	/// Resizing keeps the top-left corner fixed and moves only the right edge, or the bottom edge
	/// for Height.
	/// </summary>
	public double   Width	{ get=>Item.Bound.Width; set {Item.Bound = new Bound2(Left, Top, Left+value, Top+Height); Hub.Modified(Item);} }
	public double   Height	{ get=>Item.Bound.Height; set {Item.Bound = new Bound2(Left, Top, Left+Width, Top+value); Hub.Modified(Item);} }
	private string VisibilityPath { get=>Item.VisibilityPath; set=>Item.VisibilityPath = value; }
	/// <summary>
	/// If GetVisibilityPaths returns null, the field stays null and the call is retried on the next
	/// read.
	/// </summary>
	private List<GChoiceItem> VisibilityChoices { get=>_visibilityChoices ??= Item.GetVisibilityPaths()?.Select(a=>new GChoiceItem(a)).ToList(); }

	private void Delete()
	{
		// Clearing the selection after removal leaves the panel with no reference to the deleted
		// item.
		Item.Owner.Remove(Item);
		BHub.ClearSelection();
	}
	private void GotoItem(int delta)
	{
		// Selects the entry delta steps away from the item in its owner's container, passing the
		// shifted index through Mod.
		var array = Item.Owner.GetContainer(Item);
		BHub.Selection = array.Mod(array.IndexOf(Item) + delta);
	}
	private void EditReport()
		=> BHub.Selection = Item.Owner;

	private List<GChoiceItem> _visibilityChoices;
	RItem Item;
}
