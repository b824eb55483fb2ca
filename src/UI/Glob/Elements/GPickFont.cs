/*
 * Font picker element bound to a target path, with a gang constructor.
 */
namespace Flux
{
  public class GPickFont : GElement
  {
    public GPickFont(EGTag tag, object target, string path)
      : base(tag, target, path)
    {
    }
    public GPickFont(GPickFont[] gang)
      : base(gang)
    { }
  }
}
