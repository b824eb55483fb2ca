/*
 * Runs several globs as one: each child appends its elements to a shared list, and each new
 * unowned element is stamped with the glob that made it.
 */
namespace Flux
{
  public class ConcatGlob : CompositeGlob
  {
    public ConcatGlob(System.Collections.Generic.IEnumerable<Glob> globs) : base(globs)
    {
      // Needs at least one child, because the object is taken from the first.
      Obj = mGlobs[0].Obj;
    }

    public override void GetUI(System.Collections.Generic.List<GElement> set)
      {
      foreach (var glob in mGlobs)
        {
        var old = set.Count;
        glob.GetUI(glob.TempSet = set);
        for (var i = old; i < set.Count; i++)
          {
          var e = set[i];
          if (e.Owner == null)
            e.Owner = glob;
          }
        }
      }

    public override void GetTips(System.Collections.Generic.List<GElement> set)
      {
      foreach (var glob in mGlobs)
        {
        var old = set.Count;
        // A child that throws while adding tips is skipped, but the elements it added before
        // throwing still get their owner.
        try
          {
          glob.GetTips(glob.TempSet = set);
          }
        catch { }
        for (var i = old; i < set.Count; i++)
          {
          var e = set[i];
          if (e.Owner == null)
            e.Owner = glob;
          }
        }
      }
  }
}
