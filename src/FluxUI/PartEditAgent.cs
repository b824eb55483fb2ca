using System.Collections.Generic;
using System.Windows.Input;
using Geo;

namespace Flux;

/// <summary>
///   Agents are added and removed when tab selection changes in PartEditor.
///   The results ot this agent is visible in the viewport.
/// </summary>
public class PartEditAgent
{
  protected readonly PartEditor mEditor;
  protected readonly Part       mPart;
  protected          Scene      mScene;

  public PartEditAgent(PartEditor editor)
  {
    mEditor = editor;
    mPart   = editor.Part;
  }

  /// <summary>
  /// Overrides must call this so the command handler and the key watch stay paired with activation.
  /// </summary>
  public virtual void Activate(bool active)
  {
    if (active) {
      FX.AddCmdHandler(HandleCmd);
      KeyNotify.Listen(KeyNotify.EClient.Drawing, KeyWatch);
    }
    else {
      // Unregistration runs in the reverse order of registration.
      KeyNotify.StopListening(KeyWatch);
      FX.RemoveCmdHandler(HandleCmd);
    }

    ToolTray.Update();
  }

  /// <summary>
  /// Agents without machines keep these null defaults.
  /// </summary>
  public virtual Machine Machine => null;

  public virtual IList<MCIndex> Machines => null;

  /// <summary>
  ///   Get the current view state from the scene of this agent.
  /// </summary>
  public virtual AgentState State => null;

  /// <summary>
  ///   Execute part-related commands (not VM-related, those are sent to Flux.Hub).
  /// </summary>
  public virtual bool HandleCmd(ECmd cmd, object[] data) => false;

  public virtual bool HandleEditCmd(EEditCmd cmd, bool execute) => false;

  protected virtual bool KeyWatch(Key key) => false;

  /// <summary>
  ///   Rebuild the contents of this view and restore camera parameters.
  /// </summary>
  public virtual void Refresh(AgentState? state)
  {
  }

  public virtual void SwitchMachine(Machine mc)
  {
  }

  public virtual void SwitchedMaterial()
  {
  }

  public virtual void SwitchMaterial(string material, double thicknes)
  {
  }

  public virtual void ZoomExtents()
  {
    Lux.UIScene.ZoomExtents();
  }

  /// <summary>
  /// The actor singletons come before the content. The same instances are shared by every wrapper
  /// built here.
  /// </summary>
  protected static VModel MakeWrapperVM(VModel content)
  {
    List<VModel> vms = [];
    vms.AddM(GlobActors.It, DragActors.It, MiscActors.It, content);
    return new GroupVModel("PartEditor", vms);
  }
}
