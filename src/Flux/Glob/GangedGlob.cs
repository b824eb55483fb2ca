/*
 * Merges the UI elements of several globs into combined elements, so one control can act on every
 * glob at once. GetUI asks each glob for its elements and marks every glob after the first as a
 * gang second. It then walks the first glob's elements, finds the element with the same tag and
 * type in every list, and builds a merged element from that array. An element is dropped if any
 * glob lacks a match, if the first glob refuses the tag, or if a GangIfSame element's values
 * differ. Focus is passed to every glob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lux;
namespace Flux;

public class GangedGlob(IEnumerable<Glob> globs) :CompositeGlob(globs) {
  readonly List<GElement> mPieces = [];
  public override void GetUI(List<GElement> set) {
    // Cleared first so that repeated GetUI calls don't pile up old merged elements.
    mPieces.Clear();
    var list=new List<List<GElement>>();
    foreach(var glob in mGlobs) {
      var tempSet=new List<GElement>();
      glob.GetUI(glob.TempSet=tempSet);
      list.Add(tempSet);
    }
    mGlobs.Skip(1).ForEach(a => a.GangSecond=true);
    foreach(var elem in list[0]) {
      if(elem.NoGang) continue;
      // Only element types with a constructor taking an array of their own type can be ganged; for
      // a type Foo, that is Foo(Foo[]).
      var arrayType=elem.GetType().MakeArrayType();
      var ctor=elem.GetType().GetConstructor(new[] { arrayType });
      if(ctor==null) continue;
      var nomatch=false;
      var array=Array.CreateInstance(elem.GetType(), list.Count);
      // The loop starts at 0, so the first glob's own list is searched too and fills slot 0 of the
      // array.
      for(var n=0;n<list.Count;n++) {
        var other=list[n].FirstOrDefault(a => a.Tag==elem.Tag && a.GetType()==elem.GetType());
        if(other==null) {
          nomatch=true;
          break;
        }
        array.SetValue(other, n);
      }
      if(nomatch || !mGlobs[0].OkToGang(mGlobs, elem.Tag)) continue;
      if(elem.GangIfSame) {
        var match=true;
        var value=elem.Value;
        foreach(GElement other in array) {
          var oValue=other.Value;
          // Float and double values are compared through EQ; any other type uses object Equals.
          if(oValue is double oValDbl) {
            match=((double)value).EQ(oValDbl);
          } else if(oValue is float oValFlt) {
            match=((float)value).EQ(oValFlt);
          } else {
            match=Equals(value, oValue);
          }
          if(!match) break;
        }
        if(!match) continue;
      }
      mPieces.Add((GElement)ctor.Invoke(new object[] { array }));
    }
    set.AddRange(mPieces);
  }
  public override void OnFocused(GElement elem) {
    mGlobs.ForEach(a => a.OnFocused(elem));
  }
}
