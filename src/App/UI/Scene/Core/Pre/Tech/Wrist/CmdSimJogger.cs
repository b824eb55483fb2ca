/*
 * Drives the trim simulator for one command sequence: Start plays its core commands, Reset stops
 * and homes the simulator, and PositionJog stops playback and shows the posture at an offset.
 */
namespace Flux;

sealed class CmdSimJogger(TrimTech tech, FanCmdSeqPostureIntr intr)
{
    readonly FanCmdSeqPostureIntr mIntr = intr;
    public TrimTech Tech { get; } = tech;

    public void Start() => Tech.TrimSim.Start(mIntr.CoreCmds);

    public void Reset()
    {
        Tech.TrimSim.Stop();
        Tech.TrimSim.SetHome();
    }

    public void PositionJog(double offset)
    {
        Tech.TrimSim.Stop();
        Tech.TrimSim.CurrentPosture = mIntr.GetOffsetPosture(offset);
    }
}
