using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
   /// <summary>The panel of a component being taught (E3SurfaceGlob's Teach shows it as a dialog): its name; OK gives
   /// the component its GUID and closes the dialog.</summary>
   class ComponentGlob : Glob {
      readonly Component mComp;

      public ComponentGlob(Component comp) : base(comp) { mComp = comp; }

      public override void GetUI(List<GElement> set) {
         Text(EGTag.Name, nameof(Component.Name), target: mComp);
         Button(EGTag.OK, DoOK, selectAfter: false);
      }

      void DoOK() {
         mComp.GUID = Guid.NewGuid();
         if (BA.IsModalDlgOpen) CloseDialog();
      }

      static void CloseDialog() => BA.ModalDlgs.Last().Close();
   }
}
