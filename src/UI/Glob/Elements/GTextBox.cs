/*
 * Numeric or text edit box bound to a target field, with optional range, step and decimals. The
 * MakePair helpers append a left box and a right-half box named by the separator. The gang
 * constructor copies display and editing settings from the first member.
 */
using System.Collections.Generic;
namespace Flux
{
  public class GTextBox : GElement
  {
    public GTextBox(EGTag tag, object target, string field)
      : base(tag, target, field)
    {
    }
    public GTextBox(string name, EGTag tag, object target, string field)
      : base(name, tag, target, field)
    {
    }
    public GTextBox(string name, EGTag tag, object target, string field, double min, double max, double step = 1)
      : base(name, tag, target, field)
    {
      Min = min;
      Max = max;
      Step = step;
    }
    public GTextBox(EGTag tag, object target, string field, double min, double max, double step)
      : base(tag, target, field)
    {
      Min = min;
      Max = max;
      Step = step;
    }

    /// <summary>
    /// Tooltips are ids turned into text with XL, and a zero id leaves the tooltip unset.
    /// </summary>
    public static void MakePair(
      List<GElement> set, object target,
      EGTag tag1, string field1, double min1, double max1, double step1, int tooltip1, 
      string separator,
      EGTag tag2, string field2, double min2, double max2, double step2, int tooltip2)
      {
      var left = new GTextBox(tag1, target, field1, min1, max1, step1);
      set.Add(left);
      // The separator string becomes the right box's name.
      var right = new GTextBox(separator, tag2, target, field2, min2, max2, step2)
        {
        RightHalf = true
        };
      set.Add(right);
      if (tooltip1 != 0) left.ToolTip = tooltip1.XL();
      if (tooltip2 != 0) right.ToolTip = tooltip2.XL();
      }

    /// <summary>
    /// Works like the first pair, but both boxes also share Decimals and Disabled.
    /// </summary>
    public static void MakePair(List<GElement> set, object target, 
      EGTag tag1, string field1, double min1, double max1, double step1, int tooltip1,
      string separator,
      EGTag tag2, string field2, double min2, double max2, double step2, int tooltip2,
      int decimals, bool disable = false)
      {
      var left = new GTextBox(tag1, target, field1, min1, max1, step1)
        {
        Decimals = decimals,
        Disabled = disable,
        };
      set.Add(left);
      var right = new GTextBox(separator, tag2, target, field2, min2, max2, step2)
        {
        RightHalf = true,
        Decimals = decimals,
        Disabled = disable
        };
      set.Add(right);
      if (tooltip1 != 0) left.ToolTip = tooltip1.XL();
      if (tooltip2 != 0) right.ToolTip = tooltip2.XL();
      }

    public GTextBox(GTextBox[] gang) : base(gang)
      {
      // The gang must hold at least one box, because gang[0] throws on an empty array.
      var first = gang[0];
      this.Min = first.Min;
      this.Max = first.Max;
      this.Step = first.Step;
      this.Decimals = first.Decimals;
      UpdateOnType = first.UpdateOnType;
      ReadOnly = first.ReadOnly;
      MaxLength = first.MaxLength;
      RightHalf = first.RightHalf;
      NarrowEdit = first.NarrowEdit;
      }

    /// <summary>
    /// Min, Max and Step stay NaN when a constructor without a range is used.
    /// </summary>
    public readonly double Min = double.NaN;
    public readonly double Max = double.NaN;
    public readonly double Step = double.NaN;
    /// <summary>
    /// Starts from the environment's UI decimals unless a caller overrides it.
    /// </summary>
    public int Decimals = FX.Env.UIDecimals;

    public bool NanOK, UpdateOnType, ReadOnly, IsMarkdown;
    public int MaxLength;
    public bool RightHalf, NarrowEdit;
    }
  }
