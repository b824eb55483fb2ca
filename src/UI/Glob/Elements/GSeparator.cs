/*
 * Separator element whose rank is 100 for navigation tags and 200 for selection tags, otherwise
 * left as the base sets it.
 */
namespace Flux
{
  public class GSeparator : GElement
  {
    public GSeparator(EGTag tag = EGTag.None)
      : base(tag)
    {
      if (tag == EGTag.Navigation)
        Rank = 100;
      if (tag == EGTag.Selection)
        Rank = 200;
    }

    public GSeparator(GSeparator[] gang) : base(gang)
    { }

    public GSeparator(string name) : base(name, EGTag.None)
      {
      }
    }
  }
