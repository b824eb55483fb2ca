/*
 * Color picker element bound to a target path, with a gang constructor.
 */
namespace Flux
{
  public class GPickColor : GElement
  {
    public GPickColor(EGTag tag, object target, string path)
      : base(tag, target, path)
    {
    }
    public GPickColor(GPickColor[] gang)
      : base(gang)
    { }
  }
}
