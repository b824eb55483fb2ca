/*
 * Builds tips for a cut atom: a header when its entity is dangling with a view model whose mood is
 * not bad, and an info line for machine stops.
 */
using System.Collections.Generic;

namespace Flux
{
	internal class CutAtomGlob:Glob
	{
		public CutAtomGlob(CutAtom atom):base(atom)
		{
			mAtom=atom;
		}

		public override void GetTips(List<GElement> set)
		{
			CutEntity ent=mAtom.Entity;

			if(ent.FreedomState is CutEntity.EFreedomStates.Dangling&&ent.VModel!=null&&((VModel)ent.VModel).Mood!=EMood.Bad)
			{
				set.Add(new GHeader(6144));
			}

			if(mAtom.MachineStop)
			{
				set.Add(new GInfo(6406));
			}
		}

		private CutAtom mAtom;
	}
}
