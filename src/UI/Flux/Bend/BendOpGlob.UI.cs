namespace Flux;

/// <summary>The bend panel's fields: angle and place on the table, station and setup, coining, bumping, pre-bend,
/// the actions on the bend (flip, skip, ungroup, regrip, angle control) and, for developers, its diagnostics.</summary>
public partial class BendOpGlob
{
  const double Tau = Math.Tau;

  public override void GetUI(List<GElement> set) {
    Header("Bend {0}".F(mOp.SeqNo + 1));
    if (mOp.IsSkipped) {
      Button("Unskip", UnskipBend);
      return;
    }
    if (!mOp.IsFormBend && !mOp.IsFlatBend) Number(EGTag.BendOpAngle,"OpAngle",-90,90,1);
    Number(EGTag.BendOpPosition,"OpPosition",0,mTech.BMachine.TableLength,1);
    if (mTech.Setups.Count > 1) Choices(EGTag.SetupNo,"NSetup","NSetups");
    if (Stations.Count > 1) Choices(EGTag.Station,"NStation","NStations");
    if (mOp.Lines[0].CanCoin) CheckBox(EGTag.Coining,"Coining");
    if (!mOp.IsHem && !mOp.IsFormBend) {
      CheckBox(EGTag.IsBumping,"IsBumping");
      if (IsBumping) {
        Number(EGTag.BumpSteps,"BumpSteps",3,99,1);
        Text(EGTag.BumpStepLength,"BumpStepLength",readOnly:true);
      }
    }
    if (mOp.IsHem || mOp.IsFlatPreBend) {
      CheckBox(EGTag.PreBending,"PreBending");
      if (PreBending) Number(EGTag.PrebendAngle,"PrebendAngle",1,179,1);
    }
    Button("Flip",FlipOp);
    if (mOp.Lines.Count > 1) Button(EGTag.UngroupBend,UngroupBend);
    if (mTech.UnskippedOps.Count > 1) Button("Skip",SkipBend);
    if (AddRegrip(mOp,true)) Button(EGTag.AddRegrip,() => AddRegrip(mOp));
    if (mTech.BMachine.HasAnyACB) Button(EGTag.ACBSettings,EditACBSettings);
    if ((mOp as IBSimStage).CRawState != 0) Button("Mask errors",() => MaskErrors(true));
    if (BA.DeveloperMC) {
      Separator(EGTag.None);
      Button("Steps",ComputeSteps);
      Button("Ground planes",ShowGroundPlanes);
      Button("Y0 shadow",ShowY0Shadow);
      Button("Local flat",ShowLocalFlat);
    }
  }

  /// <summary>Sets a panel field and runs changed when the value changed</summary>
  void Set<T>(ref T field,T value,Action changed) {
    if (EqualityComparer<T>.Default.Equals(field,value)) return;
    field = value;
    changed?.Invoke();
  }
}
