/*
 * Slider element with two modes. The named constructor keeps its own value and reports changes
 * through a callback. The field constructor reads and writes the target field through the base
 * Value.
 */
namespace Flux
{
  public class GSlider : GElement
  {
    public bool ShowTicks = true, Snap = true, NoLabel = true, Log, OneLine;
    public GSlider(string name, EGTag tag, double min, double max, double value, System.Action<EGTag, double> setter) : base(name, tag)
      {
      Min = min;
      Max = max;
      mSetter = setter;
      mValue = value;
      // Replaces the NoLabel default of true, so only a slider tagged None hides its label.
      NoLabel = tag == EGTag.None;
      }

    public GSlider(EGTag tag, object target, string field, double min, double max) : base(tag, target, field)
      {
      Min = min;
      Max = max;
      NoLabel = tag == EGTag.None;
      }

    public double Min { get; private set; }
    public double Max { get; private set; }

    public override object Value
      {
      get { if (mSetter != null) return mValue; return base.Value; }
      set
        {
        if (mSetter != null)
          {
          // The value must be a boxed double, or the cast throws. The callback runs only when the
          // clamped value differs by EQ from the stored one.
          double d = ((double)value).Clamp(Min, Max);
          if (!mValue.EQ(d)) mSetter(Tag, mValue = d);
          if (Log) Flux.Log.OutL("Value: {0}", d.ToS(2));
          }
        else base.Value = value;
        }
      }

    private double mValue;
    private System.Action<EGTag, double> mSetter;
    }
  }
