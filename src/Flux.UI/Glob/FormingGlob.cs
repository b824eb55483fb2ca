/*
 * Shows actions and tips for one forming, comparing it against every forming on every plane entity
 * in its owner's model. The constructor gathers the full list and the subset similar to this
 * forming once. The selection commands and the instance count both read those cached arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

class FormingGlob : Glob
{
	private readonly Forming 	mForm;
	private readonly Forming[] 	mAll, mSimilar;
	public FormingGlob(Forming form) : base(form)
	{
		mForm = form;
		mAll = ((Entity3)form.Owner).Model.Entities.OfType<E3Plane>().SelectMany(a=>a.Formings).ToArray();
		mSimilar = mAll.Where(a=>a.SimilarTo(form, false)).ToArray();
	}
	public override void GetUI(List<GElement> set)
	{
		// The label reads Teach once the forming is identified and Identify before that; both run
		// Teach.
		Button(mForm.IsIdentified ? EGTag.Teach : EGTag.Identify, Teach, selectAfter: false).NoGang = true;
		Button(EGTag.ConvertToHole, ConvertToHole, selectAfter: false);
		Button(EGTag.Delete, Delete, selectAfter:false);
		if (mSimilar.Length > 1)
			Selection(EGTag.SelectSimilar, SelectSimilar);

		if (mAll.Length > mSimilar.Length)
			Selection(EGTag.SelectAll, SelectAll);
	}

	public override void GetTips(List<GElement> set)
	{
		Header(1004);
		if (mForm.IsIdentified)
		{
			Info(EGTag.Name, mForm.Name);
		}

		if (!DescribeForm(set))
		{
			// Without semantics, the largest-area footprint loop describes the forming. When that
			// loop has no shape text, its oriented bounding box gives text such as "12.5x40.0".
			var footprint = mForm.Footprint.MaxBy(a=>a.Area)!.Cleanup();
			var shapeDesc = footprint.ShapeDesc.ToS();
			if (shapeDesc.IsBlank()) 
			{
				var size = new OBBComputer(footprint).OBBSize;
				shapeDesc = $"{size.X.ToS(1)}x{size.Y.ToS(1)}";
			}
			GInfo.Multiple(set, EGTag.Footprint, shapeDesc, EGTag.Height, mForm.Height.ToS(1));
		}
		if (mSimilar.Length > 1)
			Info(EGTag.Instances, mSimilar.Length);
	}

	private bool DescribeForm(List<GElement> set)
	{
		var sem = mForm.Semantics;
		if (sem == null) return false;
		var tipe = sem.Type;
		var args = sem.Args;
		Info(EGTag.Type, tipe.XL());
		// Types other than Cylinder and Hemi show only their type name, but the method still
		// returns true, so the footprint fallback is skipped.
		switch (tipe)
		{
			case Forming.EType.Cylinder:
				GInfo.Multiple(set, EGTag.Radius, args[0].ToS(), EGTag.AngleD, args[1].ToS(1));
				break;
			case Forming.EType.Hemi:
				GInfo.Multiple(set, EGTag.Radius, args[0].ToS(), EGTag.AngleD, args[1].ToS(1), EGTag.Radius2, args[2].ToS());
				break;
		}

		return true;
	}

	void Delete()
	{
		mForm.Owner.DeleteForming(mForm);
		BHub.ClearSelection();
	}
	void ConvertToHole()
	{
		mForm.Owner.ConvertToHole(mForm);
		BHub.ClearSelection();
	}

	void Teach()
	{
		Hub.EditModal(mForm);
		BHub.ClearSelection();
		BA.After(1, () => BA.MainWin.Focus());
	}

	void SelectSimilar()
	{
		BHub.Selection = mSimilar;
	}

	void SelectAll()
	{
		BHub.Selection = mAll;
	}

}
