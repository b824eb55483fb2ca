/*
 * Text element bound to a target field, with tiny and centered display flags.
 */
namespace Flux
{
  public class GLabel : GElement
  {
    public GLabel(EGTag tag, object target, string field)
      : base(tag, target, field)
    {
    }
    public bool Tiny, Centered;
  }
}
