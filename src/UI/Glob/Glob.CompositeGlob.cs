/*
 * Base for a glob made of child globs. It has no object of its own, attaches its children in order
 * and detaches them in reverse.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
  public abstract class CompositeGlob : Glob
  {
    protected readonly Glob[] mGlobs;

    protected CompositeGlob(IEnumerable<Glob> globs) : base(null)
    {
      mGlobs = globs.ToArray();
    }

    public Glob[] Globs { get { return mGlobs; } }

    protected override void OnAttach()
    {
      mGlobs.ForEach(a => a.DoAttach(true));
    }
    protected override void OnDetach()
    {
      mGlobs.Reversed().ForEach(a => a.DoDetach(true));
    }
  }
}
