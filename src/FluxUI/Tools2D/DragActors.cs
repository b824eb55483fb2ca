using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

namespace Flux
/// <summary>
/// Managing Drag Operations in Flux.
/// </summary>  
{
  /// <summary>
  /// VM is set only for operations drawn as actors. Without it, Redraw does nothing.
  /// </summary>
  public abstract class DragOperation
  {
    VModel mVM;
    protected enum EAct
    {
      Start,
      Move,
      Finish,
      Cancel
    }

    protected abstract void Action(EAct act);
    public virtual void OnDraw()
    {
      // A subclass marked Draw = true must override this, or it only warns.
      Debug.WarnOnce($"Implement {GetType().Name}.Draw()");
    }

    protected void Redraw()
    {
      mVM?.Redraw();
    }

    internal VModel VM
    {
      set { mVM = value; }
    }

  }
  /// <summary>
  /// Applying a custom tag to a class, signalling that this is a drag operation for mouse.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  internal sealed class DragOpAttribute : Attribute
  {
    public bool Draw;
  }

  internal class DragOpVModel : VModel
  {
    public DragOpVModel(DragOperation dop) : base(null)
    {
      Drag    = dop;
      // The back link lets the operation's Redraw reach its view model.
      Drag.VM = this;
    }

    public DragOperation Drag { get; private set; }

    /// <summary>
    /// Is called to display the drag operation in the openGL window if in the drag operation actors are found.
    /// </summary>
    public override void Draw()
    {
      Drag.OnDraw();
    }
  }

  public class DragActors : VModel
  {
    private DragActors() : base(null)
    {
    }

    /// <summary>
    /// Created on first use. sChildren is static, so all drags share one list.
    /// </summary>
    public static DragActors It => sIt ??= new DragActors();

    /// <summary>
    /// Adding a drag operation actor to the collection if the attribute "Draw" is set to true.
    /// </summary>
    /// <param name="drag"></param>
    public static void Add(DragOperation drag)
    {
      var attr = drag.GetType().GetCustomAttribute<DragOpAttribute>();
      // Only classes marked [DragOp(Draw = true)] get a view model and are drawn.
      if (attr is {Draw: true}) {
        sChildren.Add(new DragOpVModel(drag));
        It.ChildAdded();
      }
    }

    public static void Remove(DragOperation drag)
    {
      // Walking backwards keeps RemoveAt from skipping entries. Every entry for this drag is
      // removed.
      for (int i = sChildren.Count - 1; i >= 0; --i) {
        if (sChildren[i].Drag == drag) {
          sChildren[i].Removed(It.Id);
          sChildren.RemoveAt(i);
        }
      }
    }

    public override VModel GetChildVM(int n)
    {
      // An index past the end returns null, which marks the end of the children.
      if (n >= sChildren.Count) {
        return null;
      }

      return sChildren[n];
    }

    static DragActors sIt;
    static List<DragOpVModel> sChildren = [];
  }

  public abstract class DragOperation2D : DragOperation
  {
    
    Point2 mAnchor, mPtPrev, mPt;
    bool miFirst = true;

    protected Point2 Anchor => mAnchor;
    
    /// <summary>
    /// Previous position of the mouse in the last frame
    /// </summary>
    protected Point2 PtPrev => mPtPrev;
    
    protected Point2 Pt => mPt;
    /// <summary>
    /// The anchor is the press position converted to world. Pt and PtPrev come from Pos2D.
    /// </summary>
    protected DragOperation2D()
    {
      Glob.ToolTipSrc = null;
      GLMouse.Register(OnMouse, EMouse.L_Down | EMouse.Motion | EMouse.L_Up);
      mAnchor = Lux.PixelToWorld(GLMouse.DownPos);
    }

    private void OnMouse(EMouse em)
    {
      var pt = GLMouse.Pos2D;
      mPtPrev = Pt;
      var eact = EAct.Move;
      if (miFirst) {
        // On the first event PtPrev equals Pt, so the first movement delta is zero.
        mPtPrev = pt;
        eact = EAct.Start;
        miFirst = false;
        // The key listener and actor entry are added only on the first mouse event.
        KeyNotify.Listen(KeyNotify.EClient.Drag, KeyWatch);
        DragActors.Add(this);
      }

      // L_Up is tested as a flag, so a combined event still finishes the drag.
      if ((em & EMouse.L_Up) != 0) {
        eact = EAct.Finish;
        DragActors.Remove(this);
        KeyNotify.StopListening( KeyWatch);
      }

      mPt = pt;
      Action(eact);
    }

    private bool KeyWatch(Key key)
    {
      // Escape removes the actor, the key watch and the mouse handler before Action(Cancel) runs.
      if (key == Key.Escape) {
        var eact = EAct.Cancel;
        DragActors.Remove(this);
        KeyNotify.StopListening(KeyWatch);
        mPt = GLMouse.Pos2D;
        GLMouse.Unregister(OnMouse);
        Action(eact);
        return true;
      }

      return false;
    }
  }


  public abstract class DragOnLine : DragOperation
  {
    private Point3 mAnchor, mPtPrev, mPt;

    private bool mFirst;

    private Point3 mA;
    private Point3 mB;
    protected DragOnLine(Point3 pa, Point3 pb)
    {
      mA     = pa;
      mB     = pb;
      mFirst = true;
      Glob.ToolTipSrc = null;
      GLMouse.Register(OnMouse, EMouse.L_Down | EMouse.Motion | EMouse.L_Up);
    }

    protected Point3 Anchor => mAnchor;

    protected Point3 PtPrev => mPtPrev;
    
    /// <summary>
    /// Returns last world position along the line
    /// </summary>
    protected Point3 Pt => mPt;

    /// <summary>
    /// In which the mouse position is calculated, changes in the mouse position,
    /// based on the process type. If process is completed, change is written into the property, "Pt"
    /// </summary>
    /// <param name="evt"></param>
    private void OnMouse(EMouse evt)
    {
      var ray = Lux.GetRay();
      // Events where GetLineLineDist returns false are dropped, including the first, so Start
      // waits for a usable hit.
      if (Geo.GetLineLineDist(mA, mB, ray.Start, ray.End,
            out Point3 hit, out Point3 p2)) {
        mPtPrev = Pt;
        var eact = EAct.Move;
        if (mFirst) {
          // The anchor is the first hit on line AB, not the press position.
          mPtPrev = mAnchor = p2 = hit;
          eact   = EAct.Start;
          mFirst = false;
          DragActors.Add(this);
        }

        // Unlike DragOperation2D, this matches L_Up only as the exact value.
        if (evt == EMouse.L_Up) {
          eact = EAct.Finish;
          DragActors.Remove(this);
        }

        mPt = hit;
        Action(eact);
      }
    }
  }

  public abstract class DragInPlane : DragOperation
  {
    private PlaneDef mDef;
    private Point3 mAnchor, mPtPrev, mPt;
    bool miFirst;

    protected DragInPlane(PlaneDef pd)
    {
      mDef  = pd;
      miFirst = true;
      Glob.ToolTipSrc = null;
      GLMouse.Register(OnMouse, EMouse.L_Down | EMouse.Motion | EMouse.L_Up);
    }

    public PlaneDef PDef => mDef;

    protected Point3 Anchor => mAnchor;
    protected Point3 PtPrev => mPtPrev;
    public Point3    Pt     => mPt;

    private void OnMouse(EMouse em)
    {
      var ray = Lux.GetRay();
      var ip  = mDef.Intersect(ray.Start, ray.End);
      // Rays that give a Nil intersection with the plane are ignored.
      if (!ip.IsNil) {
        mPtPrev = Pt;
        var act = EAct.Move;
        if (miFirst) {
          mAnchor = mPtPrev = ip;
          act     = EAct.Start;
          miFirst = false;
          DragActors.Add(this);
        }

        if (em == EMouse.L_Up) {
          act = EAct.Finish;
          DragActors.Remove(this);
        }

        mPt = ip;
        Action(act);
      }
    }
  }

  public abstract class DragInScreenPlane(int pixelThreshold = 20) : DragInPlane(CreateFrustumNearPlane())
  {
    /// <summary>
    /// The plane passes through the ray start and faces back toward the viewer. It is fixed when
    /// the drag is created.
    /// </summary>
    private static PlaneDef CreateFrustumNearPlane()
    {
      var ray = Lux.GetRay();
      var vec = ray.Start - ray.End;
      vec = vec.Normalized();
      return new PlaneDef(ray.Start, vec);
    }
  }
}
