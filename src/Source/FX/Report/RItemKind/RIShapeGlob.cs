/*
 * Lets a shape item use a built-in kind or outlines imported from a file. Kind choices are the
 * translated names of the first seven enum values, and the chosen index is cast straight back to
 * the enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

public class RIShapeGlob: Glob
{
	public RIShapeGlob(RIShape shape): base(shape)
			=> mShape = shape;

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GChoices(EGTag.RIShapeKind, this, nameof(NShape), nameof(ShapeKinds)));
		set.Add(new GPickFile(EGTag.RIShapeFile, this, nameof(ShapeFile), "All files|*.*"));
	}

	int NShape { get=>ShapeKinds.IndexOf(mShape.Kind.XL());  set {mShape.Kind=(RIShape.EKind)value; Hub.Modified(mShape);} }
	List<string> mShapeKinds;
	List<string> ShapeKinds
	{
		get
		{
			if (mShapeKinds==null)
			{
				mShapeKinds = new();
				for (int i=0; i<7; ++i)
				{
					var k = (RIShape.EKind)i;
					mShapeKinds.Add(k.XL());
				}
			}
			return mShapeKinds;
		}
	}
	/// <summary>
	/// The getter returns null, so the picker shows no file. The setter loads the file, takes the
	/// drawing's polylines, mirrors each vertically and reverses it, which undoes the change of
	/// winding the mirror causes. The kind becomes Custom only if at least one polyline was found,
	/// and exceptions are dropped without any message.
	/// </summary>
	string ShapeFile
	{
		get => null;
		set
		{
			try 
			{ 
				var s = FX.LoadPart(value, Part.EFXLoadFlags.ManWorld, null);
				if (s.Dwg!=null)
				{
					var xfm = Matrix2.VMirror;		//dxf has vertical axes upward, we have down
					mShape.Plines = s.Dwg.Entities
							.OfType<E2Pline>()
							.Select(a=>a.Pline.Clone().Xform(xfm).Reverse())
							.ToArray();
					if (mShape.Plines.Length != 0)
						mShape.Kind = RIShape.EKind.Custom;
					Hub.Modified(mShape);
				}
			}
			catch (Exception) {}
		}
	}
	RIShape mShape;
}
