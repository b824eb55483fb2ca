namespace Flux
{
   /// <summary>Proxy shown in selection used to edit a PrSeg</summary>
   class PrSegProxy
   {
      public readonly E2Profile EProfile;
      public readonly int NSeg;
      /// <summary>
      /// NSeg is an index into the Segments list of EProfile's profile.
      /// </summary>
      public PrSegProxy(E2Profile profile, int nSeg) { EProfile = profile; NSeg = nSeg; }
   }
}
