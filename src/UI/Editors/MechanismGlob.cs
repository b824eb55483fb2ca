/*
 * Builds a developer-only editor panel for a mechanism tree, starting from the nearest mechanism
 * ancestor: one slider per jointed mechanism and one variant picker per mechanism with variants.
 * Moving a slider sets the joint value and, while collision checks are on, reruns a pairwise
 * collision pass that sets each mechanism's IsColliding flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Flux
{
  class MechanismGlob : Glob
  {
    private readonly List<GSlider> mSliders = new();
    private readonly List<GChoices> mVariants = new();
    /// <summary>
    /// Mechanisms in depth-first order, parent before children; indices match the rows and columns
    /// of mCrash.
    /// </summary>
    private readonly List<MechanismVM> mAll = new();

    private bool mCheckCollisions;
    /// <summary>
    /// Symmetric pair table: 1 means the colliders crash, 2 means tested without a crash, 0 means
    /// not tested.
    /// </summary>
    private int[,]? mCrash;

    private MechanismGlob(MechanismVM vm) : base(vm) => GatherAll(vm);
    
    public static Glob? Make(MechanismVM vm)
    {
      if (!BA.DeveloperMC)
        return null;
      var scene = vm.Scene;
      var ancestors = scene.GetAncestors(vm);
      var avms = ancestors.OfType<MechanismVM>();
      // First throws if no ancestor is a MechanismVM.
      var mvm = avms.First();
      return new MechanismGlob(mvm);
    }

    public override void GetUI(List<GElement> set)
    {
      set.Add(new GCheckBox("Collision Checks", EGTag.None, this, nameof(CheckCollisions)));
      set.AddRange(mSliders);
      set.AddRange(mVariants);
    }

    private bool CheckCollisions
    {
      get => mCheckCollisions;
      set
      {
        mCheckCollisions = value;
        // Turning checks off clears every flag, so no mechanism keeps a stale collision mark.
        if(!value)
          mAll.ForEach(a => a.Mech.IsColliding = false);
        else
          UpdateAllCollisions();
      }
    }

    private void GatherAll(MechanismVM vm)
    {
      var m = vm.Mech;
      mAll.Add(vm);
      if(m.Joint != Mechanism.EJoint.None)
      {
        var gs = new GSlider(m.Name, EGTag.None, m.JMin, m.JMax, m.JValue, (_, v) => SetValue(vm, v)) { OneLine = true };
        mSliders.Add(gs);
      }
      if(m.Variants != null)
      {
        var mc = new MechVariantSetter(m);
        var gc = new GChoices(m.Name + ":", EGTag.None, mc, "NChoice", "Choices");
        mVariants.Add(gc);
      }
      //gather children:
      for(int k=0; ; k++)
      {
        // Child indices are probed from 0 until the first null; a child that is not a MechanismVM
        // is skipped along with its subtree.
        var kid = vm.GetChildVM(k);
        if(kid == null)
          break;
        if(kid is MechanismVM avm)
          GatherAll(avm);
      }
      // Runs after every recursive call, so the last allocation, in the outermost call, sizes the
      // table to the full count.
      mCrash = new int[mAll.Count, mAll.Count];
    }

    class MechVariantSetter
    {
      private readonly Mechanism mMech;
      internal MechVariantSetter(Mechanism m) => mMech = m;
      /// <summary>
      /// One more entry than Variants: three variants give "Variant 0" through "Variant 3".
      /// </summary>
      public string[] Choices => IntExtensions.Generate(mMech.Variants!.Length+1, a => $"Variant {a}").ToArray();
      public int NChoice { 
        get => mMech.NVariant; 
        set => mMech.NVariant = value; 
      }
    }

    private void SetValue(MechanismVM vm, double val)
    {
      var m = vm.Mech;
      m.JValue = val;
      if (mCheckCollisions)
        UpdateAllCollisions();
    }

    private void UpdateAllCollisions()
    {
      mCrash!.Fill(0);
      BA.StartTiming();
      int count = mAll.Count;
      int tests = 0;
      for (int i = 0; i < count; i++)
      {
        var ami = mAll[i].Mech;
        for (int k = i+1; k < count; k++)
        {
          if(mCrash[i,k] == 0)
          {
            var amk = mAll[k].Mech;
            int res = 0;
            // Depth-first order puts a parent before its child, so checking only the later entry's
            // Parent skips directly linked pairs; pairs lacking a collider stay 0.
            if (amk.Parent != ami && ami.Collider != null && amk.Collider != null)
            {
              res = Collider.Crash(ami.Collider, amk.Collider, false) ? +1 : +2;
              tests++;
            }
            mCrash[i, k] = mCrash[k, i] = res;
          }
        }
      }
      BA.StopTiming($"{tests} collision tests:");
      // Each result is written into both cells, so scanning a full row finds every crash partner
      // of entry i.
      for (int i = 0; i < count; i++)
      {
        bool hit = false;
        for (int k = 0; k < count; k++)
        {
          if (mCrash[i, k] == 1)
          {
            hit = true;
            break;
          }
        }
        mAll[i].Mech.IsColliding = hit;
      }
    }

  }
}
