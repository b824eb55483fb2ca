/*
 * File picker element bound to a target path, carrying a filter string.
 */
namespace Flux
{
  public class GPickFile : GElement
  {
    public GPickFile(EGTag tag, object target, string path, string filter)
      : base(tag, target, path)
    {
      Filter = filter;
    }
    public string Filter { get; private set; }
  }
}
