/*
 * Shows the part's solid or surface model in the viewport and links it to the command bar.
 * Activation sets the available commands, restores the saved camera state and builds the scene
 * through Refresh. Deactivation saves the camera into the model and ends any running measurement.
 * The Measure command and Escape toggle a Measure3D on and off.
 */
using System.Linq;
using Geo;
using Geo3D;
using System.Windows.Input;

namespace Flux;

/// <summary>
///   A model view for a part, showing and editing the pose.
/// </summary>
internal class ModelAgent : PartEditAgent
{
  private readonly EPartView mView;

  private Model3 mModel;
  private Measure3D mMeasure;
  public ModelAgent(PartEditor pe) : base(pe)
  {
    mView = pe.Skin;
    // The surface model is used only in the Surface view; every other view shows the solid model.
    mModel = pe.Skin == EPartView.Surface ? pe.Part.SurfaceModel : pe.Part.Model;
    if (Debug.GetBool(EDbg.NumberEntities)) {
      for (int i = 0; i < mModel.Entities.Count; i++) {
        mModel.Entities[i].UID = i;
      }
    }
  }

  public override void Activate(bool active)
  {
    base.Activate(active);
    if (active) {
      // Measuring is offered only when the model has at least one E3Thick entity, since Measure3D
      // measures plane and flex datums.
      bool hasDrawing = mModel.Entities.Any(a=>a is E3Thick);
      bool laser = !Permit.Viewer;
      bool bend = Permit.ShopFloor;
      CmdBar.SetCmds(
        ECmd.Data0,
        ECmd.Section,
        hasDrawing ? ECmd.Measure : ECmd.Nil,
        ECmd.ZoomExtents,
        laser ? ECmd.Data1: ECmd.Nil,
        bend ? ECmd.Data4: ECmd.Nil);
      mModel.Entities.ForEach(a=>a.IsColliding = false);
      var owner = mModel.Owner;
      AgentState ags = mModel.AgentState;
      // With no saved state, the solid model borrows the surface model's camera state, so
      // switching views keeps the camera.
      if (ags == null && mModel == owner.Model && owner.SurfaceModel != null)
      {
        ags = owner.SurfaceModel.AgentState;
      }
      
      Refresh(ags);
      if ((BA.DeveloperMC || Experimental.MCAnalysis) && !hasDrawing) {
        var tris = mModel.EnumMeshes().Sum(a=>a.TriangleCount);
        FX.Out(BA.DeveloperMC? EOut.General : EOut.Talsarel, $"{tris} triangles, Bound: {mModel.Bound}");
      }
    }
    else {
      // The camera state is saved before the scene is cleared, so the next Activate restores it.
      mModel.AgentState = new AgentState(mScene);
      mMeasure?.Detach();
      mMeasure = null;
      mScene = null;
    }
  }

  public override AgentState State => mScene != null ? new AgentState(mScene) : null;

  public override bool HandleCmd(ECmd cmd, object[] data)
  {
    if (cmd == ECmd.Measure) {

      if (mMeasure == null) {
        // Always passes EPartView.Model, so GetBendXfm returns identity and measurements use the
        // unposed model.
        mMeasure = new Measure3D(mModel, EPartView.Model);
        CmdBar.SelectedCmd = ECmd.Measure;
      }
      else {
        mMeasure.Detach();
        mMeasure = null;
        CmdBar.SelectedCmd = ECmd.Nil;
      }
    }

    // Falls through to the base handler even after toggling Measure.
    return base.HandleCmd(cmd, data);
  }

  public override bool HandleEditCmd(EEditCmd cmd, bool execute)
  {
    switch (cmd) {
      case EEditCmd.SelectAll:
        if (mModel.Entities.Count == 0) {
          return false;
        }

        if (execute) {
          BHub.Selection = mModel.Entities.ToArray();
        }

        return true;
    }

    return base.HandleEditCmd(cmd, execute);
  }

  protected override bool KeyWatch(Key key)
  {
    if (key == Key.Escape) {
      if (mMeasure != null) {
        // Escape reuses the toggle, which detaches the active measurement and clears the selected
        // command.
        HandleCmd(ECmd.Measure, null);
        return true;
      }
    }

    return false;
  }

  public override void Refresh(AgentState? state)
  {
    // The model is read from the part again because it may have been replaced, e.g. after
    // SwitchMaterial refolds.
    mModel = mView == EPartView.Surface ? mPart.SurfaceModel : mPart.Model;
    var mvm = MakeWrapperVM(new ModelVM(mModel));
    mScene = new Scene(mvm, mModel.Bound);
    state?.ApplyTo(mScene);
    Lux.UIScene = mScene;
  }

  public override void SwitchMaterial(string material, double thickness)
  {
    // Only called in 3D skin, so no if-else need for Model/SurfaceModel
    if (!mPart.Thickness.EQ(thickness)) {
      mEditor.Skin = EPartView.Material;// Make the bending simulation happen on the full pipeline!
      // A 3D-sourced part with a drawing drops the drawing and unfolds again before refolding to
      // the new thickness.
      if (mPart.Info.IsSrc3D && mPart.Dwg != null) {
        mPart.Dwg = null;
        mPart.DoUnfold();
      }
      mPart.DoFoldTo3D();
      mEditor.Skin = EPartView.Model;
    }
  }
}
