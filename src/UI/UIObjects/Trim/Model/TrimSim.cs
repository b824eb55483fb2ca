namespace Flux;

/// <summary>The simulation of the trim machine's wrist: the posture shown (set by joggers and panels, or played along
/// commands), and whether the wrist then collides.</summary>
public class TrimSim(TrimTech tech)
{
    /// <summary>Speed of playing (mm of nozzle travel per second)</summary>
    public const double Speed = 200;

    public TrimTech Tech { get; } = tech;

    /// <summary>The posture shown (null: the wrist is hidden)</summary>
    public WristPosture CurrentPosture
    {
        get => mPosture;
        set
        {
            mPosture = value;
            Colliding = value != null && Tech.TrimCollider.Collides(value);
            Changed?.Invoke();
        }
    }

    public bool Colliding { get; private set; }
    public bool IsRunning => mIntr != null;

    /// <summary>Raised when the posture changes</summary>
    public event Action Changed;

    /// <summary>Plays the commands from their start</summary>
    public void Start(IEnumerable<FanCmd> cmds)
    {
        Stop();
        mIntr = new FanCmdSeqPostureIntr(cmds);
        mOffset = 0;
        CurrentPosture = mIntr.GetOffsetPosture(0);
        mTimer = BA.MakeTimer(40, true);
        mTimer.Tick += (s, e) => Advance(0.04);
    }

    /// <summary>Moves the play on by dt seconds; stops at the end</summary>
    public void Advance(double dt)
    {
        if (mIntr == null) return;
        mOffset += Speed * dt;
        CurrentPosture = mIntr.GetOffsetPosture(mOffset);
        if (mOffset >= mIntr.Length) Stop();
    }

    public void Stop()
    {
        mTimer?.Stop();
        mTimer = null;
        mIntr = null;
    }

    /// <summary>Shows the wrist at the machine's home (vertical)</summary>
    public void SetHome() => CurrentPosture = new WristPosture(Tech.TrimMachine.Home, new WristPose(0, 0));

    WristPosture mPosture;
    FanCmdSeqPostureIntr mIntr;
    double mOffset;
    System.Windows.Threading.DispatcherTimer mTimer;
}
