/*
 * Builds the property panel for one trim model: a numbered component header, a choice list for its
 * component type, and Prev/Next links that wrap around when there is more than one model.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   /// <summary>
   /// Properties for a trim step
   /// </summary>
   class TrimModelGlob : Glob
   {
      TrimModel Model => (TrimModel)Obj;

      public TrimModelGlob( TrimModel model ) : base( model )
      {
         // ToList takes a copy of the job's models once, at construction, so the numbering and
         // links use that copy.
         mModels = model.TrimJob.TrimModels.ToList();
      }
      List<TrimModel> mModels;

      public override void GetUI( List<GElement> set )
      {
         set.Add( new GHeader( $"Component #{mModels.IndexOf( Model ) + 1}" ) );
         set.Add( new GChoices( "Type", EGTag.None, this, @"ComponentTypeIdx", @"ComponentTypeNames" ) );

         if( mModels.Count > 1 )
         {
            int nn = mModels.IndexOf( Model );
            // Count is added before the modulo so the first model wraps to the last; with 3
            // models, Prev from index 0 is (0 - 1 + 3) % 3 = 2.
            set.Add( new GNavigate( GNavigate.EDir.Prev, EGTag.Prev, mModels[ ( nn - 1 + mModels.Count ) % mModels.Count ] ) );
            set.Add( new GNavigate( GNavigate.EDir.Next, EGTag.Next, mModels[ ( nn + 1 ) % mModels.Count ] ) );
         }
      }

      TrimModel.EComponent ComponentTypeIdx
      { 
         get => Model.ComponentType; 
         set => Model.ComponentType = value;
      }
      string[] ComponentTypeNames => System.Enum.GetNames<TrimModel.EComponent>();
   }
}
