namespace Flux
{
	/// <summary>The codes of the fold program for the machine's choices: how the gripper holds a side, the axes a
	/// manual step may move, and the lane the unloader drops the part in.</summary>
	public static class FZCode
	{
		/// <summary>How a side is held: by a gripper surface (up to Vacuum), or by the rotor and the guides</summary>
		public enum EGrip { Rubber, Magnet, Vacuum, Handling, Edge, Corner, EClaw, EGuide }

		/// <summary>The axes a manual step moves: gripper height and depth, blade holder, rotor</summary>
		public enum EAxis { Z31a, X31, Y31, X73, R73, TC4X }

		/// <summary>Where the unloader puts the finished part (the right lanes only take parts up to 725 mm deep)</summary>
		public enum EUnloadLane { None, Left, Right, RightTop, RightBottom }
	}
}
