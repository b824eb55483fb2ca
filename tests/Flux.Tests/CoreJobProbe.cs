using System.Reflection;
namespace Flux.Tests;
public class CoreJobProbe
{
    static readonly Assembly A = typeof(Part).Assembly;
    static string Try(string what, Func<object> f)
    {
        string r;
        try { r = "OK " + f(); }
        catch (Exception e) { var x = e is TargetInvocationException t ? t.InnerException : e; r = "EX " + x.GetType().Name + ": " + x.Message.Split('\n')[0] + " @ " + (x.StackTrace ?? "").Split('\n').FirstOrDefault()?.Trim(); }
        File.AppendAllText("/tmp/coretests/probe.txt", what + " => " + r + "\n");
        return r;
    }
    static object New(string name, params object[] args) => Activator.CreateInstance(A.GetType("Flux." + name, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
    static object Call(object o, string m, params object[] args)
    {
        var t = o.GetType();
        while (t != null)
        {
            var mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == m && x.GetParameters().Length == args.Length && x.GetParameters().Select(p => p.ParameterType).Zip(args, (p, a) => a == null || p.IsInstanceOfType(a)).All(b => b));
            if (mi != null) return mi.Invoke(o, args);
            t = t.BaseType;
        }
        throw new MissingMethodException(m);
    }
    [Fact]
    public void Probe()
    {
        File.Delete("/tmp/coretests/probe.txt");
        Try("GetTypes", () => A.GetTypes().Length);
        var dwg = new Drawing2();
        Try("RectMaker new", () => New("RectMaker", dwg));
        Try("Rect typed", () => { var w = New("RectMaker", dwg); Call(w, "TypedIn", 0, 1.0); Call(w, "TypedIn", 1, 2.0); Call(w, "TypedIn", 2, 30.0); Call(w, "TypedIn", 3, 20.0);
            ((double[])w.GetType().GetField("Arg").GetValue(w))[0] = 1; ((double[])w.GetType().GetField("Arg").GetValue(w))[1] = 2; Call(w, "RunCompleted"); return dwg.Entities.Count + " " + dwg.Bound; });
        Try("Rect PanelTypedIn", () => { var w = New("RectMaker", dwg); ((double[])w.GetType().GetField("Arg").GetValue(w))[0] = 1; Call(w, "PanelTypedIn", 0); return ""; });
        Try("Rect OnMouse", () => { var w = New("RectMaker", dwg); Call(w, "OnMouse", EMouse.Down); return ""; });
        Try("PartEditor", () => new PartEditor(new Part { Dwg = dwg }));
        var pe = new PartEditor(new Part { Dwg = dwg });
        foreach (var ag in new[] { "DwgAgent", "BendAgent", "PartCutAgent", "FoldAgent", "ModelAgent", "BlankAgent", "PartLayoutAgent", "TrimAgent", "KB40Agent", "MechanismAgent", "TrimModelAgent" })
            Try("agent " + ag, () => New(ag, pe));
        Try("glob E2Pline", () => string.Join(",", Glob.GetFor(dwg.Entities[0]).Select(g => g.GetType().Name)));
        foreach (var g in new[] { "E2PlineGlob", "DrawingGlob", "E2BendlineGlob", "E2TextGlob", "E2DimensionGlob" })
            Try("new " + g, () => string.Join(",", A.GetType("Flux." + g, true).GetConstructors().Select(c => c.ToString())));
        Try("E2PlineGlob make", () => New("E2PlineGlob", dwg.Entities[0]));
        Try("DrawingGlob make", () => New("DrawingGlob", dwg));
    }
}
