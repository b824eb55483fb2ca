namespace Flux;

/// <summary>Shows one child VModel moved by a transform (a placed part, an instance... of obj: a pick's XfmSrc.Obj).</summary>
public class XfmVModel : VModel
{
    public XfmVModel(string name, Matrix3 xfm, VModel child, object obj = null) : base(obj)
    {
        Name = name;
        mXfm = xfm;
        Child = child;
    }

    public readonly string Name;
    public readonly VModel Child;

    /// <summary>The transform from the child's coordinates to the parent's; a change redraws.</summary>
    public Matrix3 Xfm
    {
        get => mXfm;
        set { mXfm = value; Redraw(); }
    }

    public override Matrix3 GetXFM() => mXfm;
    public override VModel GetChildVM(int n) => n == 0 ? Child : null;

    private Matrix3 mXfm;
}
