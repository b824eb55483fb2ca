namespace Flux;

/// <summary>The items of a report page or of a subreport (the envelope): items entering it take it as their envelope</summary>
public class RItemList : AList<RItem>
{
    public RItemList(Report owner, RISubreport envelope) => (Owner, Envelope) = (owner, envelope);

    public Report Owner { get; }
    /// <summary>The subreport holding the items (null for the page)</summary>
    public RISubreport Envelope { get; }

    /// <summary>The item at index i, counted round the list (-1 is the last)</summary>
    public RItem Mod(int i) => Count == 0 ? null : this[((i % Count) + Count) % Count];

    protected override void OnAdded(RItem item) => item.Envelope = Envelope;
}
