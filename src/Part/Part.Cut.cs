namespace Flux
{
    /// <summary>The part's cutting technology and the switch to the cutting view.</summary>
    public partial class Part
    {
        /// <summary>The steps that cut the part's drawing (null until the part is switched to cutting)</summary>
        public FlatTech CutTech { get; set; }

        /// <summary>Makes the cutting technology unless there is one made from the current drawing (or always with ForceRetool): the drawing (unfolded
        /// first if needed) auto-tooled for the machine mc (default: the old cutting's, else CutMachine.Default) with the laser page page
        /// (default: the old cutting's for the same machine, material and thickness, else the best of the machine's book for them)
        /// and the old cutting's settings. Failed, with a message unless Silent, if there is no drawing or no cutting machine.</summary>
        public EResult DoSwitchToCutting(EDoFlags flags, CutMachine mc, LaserDBPage page)
        {
            if (CutTech != null && CutTech.Dwg == Dwg && !flags.HasFlag(EDoFlags.ForceRetool))
                return EResult.OK;
            if (Dwg == null && !DoUnfold(flags))
                return EResult.Failed;
            mc ??= CutTech?.Config.Machine ?? CutMachine.Default;
            if (mc == null)
            {   if (!flags.HasFlag(EDoFlags.Silent)) FX.Out(EOut.Warning, "There is no cutting machine installed.");
                return EResult.Failed;
            }
            var old = CutTech?.Config;                                  // a remade cutting keeps the part's settings, and the page picked for the same machine, material and thickness
            page ??= (old?.Machine, old?.MaterialName, old?.Thickness) == (mc, MatlName, Thickness) ? old.LaserPage : null;
            CutTech = new FlatTech(Dwg, new CutConfig(mc, MatlName, Thickness, page) { SHDict = old?.SHDict?.ToDictionary() });
            CutTech.DoTooling(true);
            IsDirty = true;
            return EResult.OK;
        }

        /// <summary>Auto-tools the drawing again: only the polylines without steps, or all of them with DropTooling or
        /// ForceRetool (making the technology first if there is none)</summary>
        public void DoCutTooling(EDoFlags flags = EDoFlags.None)
        {
            if (CutTech == null)
            {   DoSwitchToCutting(flags, null, null);
                return;
            }
            CutTech.DoTooling(flags.HasFlag(EDoFlags.DropTooling) || flags.HasFlag(EDoFlags.ForceRetool));
            IsDirty = true;
        }
    }
}
