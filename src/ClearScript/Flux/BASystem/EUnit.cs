namespace Flux;

/// <summary>The unit lengths are shown in (values are always kept in mm).</summary>
public enum EUnit
{
    Metric_mm,
    Metric = Metric_mm,
    Millimeter = Metric_mm,
    MM = Metric_mm,
    Metric_Inch,
    Inch = Metric_Inch,
    English = Metric_Inch,
}
