/*
 * Makes a callout between the picked points P0 and P1, carrying the text from box 0, which starts
 * as "ABC".
 */
namespace Flux;

class DimCalloutMaker : DimensionMaker
{
   public DimCalloutMaker(Drawing2 dwg) : base(dwg, EMode.DCallout, 2, 3581, 3583) => this.TArg[0] = "ABC";

   protected override void OnMouse(int phase, bool click) { }

   protected override E2Dimension MakeDim(int phase)
   {
      if (phase == 0)
      {
         return null;
      }

      var ec = new E2DimCallout(this.P0, this.P1, this.Text);
      ec.SetDwg(this.Dwg);
      return ec;
   }
   protected override void TypedIn(int box, string value)
   {
      // A blanked text box is restored to the default text.
      if (this.Text.IsBlank())
      {
         this.Panel.Set(0, this.TArg[0] = "ABC", true);
      }
   }
}
