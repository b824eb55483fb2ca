namespace Flux {
  partial class
  LaserConditionSettings {

    /// <summary>The settings of a condition of a laser database page (inherited from the page)</summary>
    public
    LaserConditionSettings( LaserCondition cond, LaserDBPage page ) : base( cond ) {
      mCond = cond;
      if( cond.Page == null )
        cond.Page = page;
    }
  }//LaserConditionSettings
}//Flux
