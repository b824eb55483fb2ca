/*
 * Reads the Glob attribute on a glob's class to decide whether the glob gets a drawing view model,
 * zoom redraws and a mouse handler. GlobActors is a single root view model whose children are the
 * GlobVModel objects created by Add. Reset detaches those children and unregisters every
 * GlobMouser. GlobVModel draws through its glob except while picking.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Flux.OpenGL;
using Lux;
namespace Flux;

[AttributeUsage(AttributeTargets.Class)]
public sealed class GlobAttribute:Attribute {
  public bool Draw,RedrawOnZoom;
  public EMouse Mouse;
  /// <summary>
  /// A Mouse value of 0 means Add registers no mouse handler.
  /// </summary>
  public GlobAttribute(bool draw=false,bool redrawOnZoom=false,EMouse overrides=0) { Draw=draw; RedrawOnZoom=redrawOnZoom; Mouse=overrides; }
}
public class GlobActors:VModel {
  public static GlobActors It=>sIt??=new();
  public static void Add(Glob glob) {
    var attr=glob.GetType().GetCustomAttribute<GlobAttribute>();
    // Globs whose class lacks the attribute get no view model and no mouse handler.
    if(attr==null) return;
    if(attr.Draw) {
      var vm=new GlobVModel(glob);
      sChildren.Add(vm);
      // The child goes into the static list before the root is notified, because GetChildVM reads
      // from that list.
      It.ChildAdded();
      if(attr.RedrawOnZoom) vm.RedrawOnZoom=true;
    }
    if(attr.Mouse!=0) {
      // The constructor registers itself with GLMouse and with sMousers, so the new instance needs
      // no other reference.
      new GlobMouser(glob, attr.Mouse);
    }
  }
  public static void Reset() {
    foreach(var vm in sChildren) vm.Removed(sIt.Id);
    sChildren.Clear();
    GlobMouser.Reset();
  }
  public override VModel GetChildVM(int n) {
    // An index past the end returns null instead of throwing.
    if(n>=sChildren.Count) return null;
    return sChildren[n];
  }
  static GlobActors sIt;
  static readonly List<VModel> sChildren=[];
  GlobActors():base(null) { }
}
public class GlobMouser {
  Glob mGlob;
  static readonly List<GlobMouser> sMousers=[];
  public GlobMouser(Glob glob,EMouse em) {
    mGlob=glob;
    GLMouse.Register(OnMouse,em);
    sMousers.Add(this);
  }
  public static void Reset() {
    sMousers.ForEach(a => GLMouse.Unregister(a.OnMouse));
    sMousers.Clear();
  }
  void OnMouse(EMouse evt) {
    mGlob.OnMouseOverVM(evt);
  }
}
public class GlobVModel:VModel {
  bool mRedrawOnZoom;
  Glob mGlob;
  public GlobVModel(Glob glob):base(glob) {
    mGlob=glob;
    glob.VM=this;
  }
  public bool RedrawOnZoom {
    set {
      // Only the first change to true registers the zoom watch, so it is registered at most once;
      // setting false does nothing.
      if(!mRedrawOnZoom && value) {
        mRedrawOnZoom=true;
        UIScene.PWatch(ScenePropChanged);
      }
    }
  }
  protected override void OnHide() {
    if(mRedrawOnZoom) UIScene.PUnwatch(ScenePropChanged);
  }
  public override void Draw() {
    if(GL.IsPicking) return;
    mGlob.OnDraw();
  }
  void ScenePropChanged(object obj,EProp prop) {
    // Only zoom changes cause a redraw; other scene properties are ignored.
    if(prop==EProp.Zoom) Redraw();
  }
}
