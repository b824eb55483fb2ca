namespace Flux
{
  /// <summary>
  ///   Selected to sequence the bend lines of a drawing (shows the BendlineSeqGlob)
  /// </summary>
  internal class BendlineSeqProxy
  {
    public Drawing2 Dwg { get; set; }
  }
}
