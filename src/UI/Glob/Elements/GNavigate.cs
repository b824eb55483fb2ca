/*
 * Navigation element that runs its action when its arrow key is pressed with no modifier keys
 * held. The gang constructor takes the action and direction from the first member.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Flux
  {
  public class GNavigate : GElement
    {
    public GNavigate(EDir dir, EGTag tag, System.Action act) : base(tag)
      {
      Action = act;
      Dir = dir;
      // Ranks are 100 plus the flag value: Up 101, Prev 102, Next 104, Down 108.
      Rank = 100 + (int)dir;
      // NoGang is left unset only for Up navigators.
      NoGang = dir != EDir.Up;
      }

    public GNavigate(EDir dir, EGTag tag, object edit) : base(tag)
      {
      Action = () => BHub.Selection = edit;
      Dir = dir;
      Rank = 100 + (int)dir;
      NoGang = dir != EDir.Up;
      }

    public GNavigate(IEnumerable<GNavigate> gang) : base(gang)
      {
      // The gang must be non-empty, because First throws otherwise.
      var first = (GNavigate)Gang.First();
      Action = first.Action;
      Dir = first.Dir;
      }

    public bool KeyWatch(Key key)
      {
      var ok = false;
      // Left and Right map to Prev and Next; any other key matches nothing.
      switch (key)
        {
        case Key.Up: ok = Dir == EDir.Up; break;
        case Key.Down: ok = Dir == EDir.Down; break;
        case Key.Left: ok = Dir == EDir.Prev; break;
        case Key.Right: ok = Dir == EDir.Next; break;
        }
      if (ok && !UI.CtrlPressed && !UI.ShiftPressed && !UI.AltPressed)
        {
        Action();
        return true;
        }
      return false;
      }

    public System.Action Action { get; private set; }
    public EDir Dir { get; private set; }

    [System.Flags]
    public enum EDir
      {
      Up = 1, Down = 8, Prev = 2, Next = 4
      }
    }
  }
