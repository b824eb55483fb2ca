/*
 * Builds the context buttons and hover tips for a selected 3D entity in the part editor. It works
 * against the surface model or the main model, depending on the editor's view. GetUI decides which
 * actions apply, including block actions when the selection sits inside a block insert, and stores
 * that insert in mIns for the explode action. Hovering over a block-related button turns
 * highlighting of the whole insert on or off through HighlightBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

class Entity3Glob : Glob
{
	private readonly	Entity3 			mEnt;
	private readonly	PartEditor 			mEditor;
	private readonly	Model3 				mModel;
	private             E3Insert?			mIns;
	private             bool				mHighlightBlock;

	private Entity3Glob(Entity3 ent) : base(ent)
	{
		mEnt = ent;
		var part = (mEditor = PartEditor.Current).Part;
		// The model is chosen once here and stays fixed for the glob's lifetime.
		mModel = mEditor.Skin == EPartView.Surface ? part.SurfaceModel : part.Model;
	}

	/// <summary>
	/// Returns null in Flat view, so no glob is shown there.
	/// </summary>
	public static Entity3Glob? Make(Entity3 ent)
		=> PartEditor.Current?.Skin == EPartView.Flat ? null : new Entity3Glob(ent);

	public override void GetUI(List<GElement> set)
	{
		var skin = mEditor.Skin;
		if (skin is EPartView.Thick or EPartView.Surface)
		{
			// A thick entity qualifies only when it has no Leeward link and an empty Windward set,
			// that is, nothing else is joined to it.
			var deletable = mEnt is E3Surface or E3Mesh or E3Insert
				|| mEnt is E3Thick thick && thick.Leeward == null && !thick.Windward.Any();
			if (deletable)
				Button(EGTag.Delete, Delete, selectAfter:false).Rank = 50;
			Selection(EGTag.ToggleSelection, ToggleSelection);
		}

		var insertVM = BHub.SelectionContainer as E3InsertVM;
		if (insertVM != null)
		{
			Selection(EGTag.SelectBlock, SelectBlock);
			// Stored here because ExplodeBlock reads mIns, so GetUI must have run with an insert
			// selected before that button fires.
			mIns = (E3Insert)insertVM.Obj!;
			Button(EGTag.ExplodeBlock, ExplodeBlock, selectAfter: false);
			var block		= mIns.Block;
			var count		= mModel.Entities.OfType<E3Insert>().Count(a=>a.Block == block);
			if (count > 1)
				Selection(EGTag.SelectSimilarBlocks, SelectSimilarBlocks, 0);
		}

		if (mEditor.Skin == EPartView.Thick && mEnt is E3Thick thk)
		{
			var all = mEditor.Part.Model.Entities.OfType<E3Thick>().ToArray();
			var ents = thk.GetConnected();
			// Offered only when the connected set is smaller than all thick entities; if
			// everything is connected, the command would change nothing.
			if (ents.Length < all.Length)
				Selection(EGTag.SelectConnected,() => BHub.Selection = ents, 0);
		}
	}

	public override void GetTips(List<GElement> set)
	{
		if (mModel.Layers.Count > 1 && mEnt.Layer != null)
			Info(EGTag.Layer, mEnt.Layer.Name);

		var o = (BHub.SelectionContainer as E3InsertVM)?.Obj;
		var ins = o as E3Insert;
		if (ins != null)
		{
			Header(EGTag.Block);
			Info(EGTag.BlockName, ins.Block.Name);
			var num = mModel.Entities.OfType<E3Insert>().Count(a=>a.Block == ins.Block);
			if (num > 1)
				Info(EGTag.Instances, num);
			
			Info("Scale", ins.Xfm.ScaleFactor);
		}
	}
	public override void OnMouseOverGElem(GElement? elem)
	{
		HighlightBlock = elem?.Tag is EGTag.ExplodeBlock or EGTag.SelectBlock
			|| elem?.Tag == EGTag.Delete && BHub.SelectionContainer is E3InsertVM;
	}

    private void Delete()
    {
		if(BHub.SelectionContainer is E3InsertVM insVM)
			mModel.Entities.Remove(insVM.Obj!);
		mModel.Entities.Remove(mEnt);
		BHub.ClearSelection();
    }

    private void ExplodeBlock()
    {
	    var part = mModel.ExplodeOneBlock(mIns!);
	    if (part != null)
	    {
			BHub.ClearSelection();
			Hub.Edit(part);
	    }
    }

    private bool HighlightBlock
	{
		set
		{
			if (mHighlightBlock.Set(value) && BHub.SelectionContainer is E3InsertVM insVM)
				((Entity3)insVM.Obj!).IsHighlighted = mHighlightBlock = value;
		}
	}

	private static void SelectBlock()
	{
		if (BHub.SelectionContainer is E3InsertVM insVM)
			BHub.Selection = insVM.Obj;
	}

	private void SelectSimilarBlocks()
	{
		if (BHub.SelectionContainer is E3InsertVM insVM)
		{
			var block = ((E3Insert)insVM.Obj!).Block;
			BHub.Selection = mModel.Entities.OfType<E3Insert>().Where(a => a.Block == block);
		}
	}

	private void ToggleSelection()
    {
        // Selects every entity that is not currently selected, which inverts the selection.
        BHub.Selection = mModel.Entities.Where(a => !a.IsSelected);
    }
}
