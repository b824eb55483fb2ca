namespace Flux;

/// <summary>The small icons a panel button can show beside its text.</summary>
public enum EIcon
{
    None,
    BulletOrange,
}
