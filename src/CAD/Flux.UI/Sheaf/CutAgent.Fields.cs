namespace Flux;
partial class CutAgent
   {
   /// <summary>The cutting technology shown</summary>
   FlatTech mTech;

   /// <summary>Is the agent the part's own cutting view (not a part nested in a job)?</summary>
   bool mInPart;

   /// <summary>The measuring tool while measuring</summary>
   Measure2D mMeasure;

   /// <summary>The nested part shown, when the agent shows a part of a job (JobEditor); null in the part's own view</summary>
   public NestPart NestPart { get; set; }
   }
