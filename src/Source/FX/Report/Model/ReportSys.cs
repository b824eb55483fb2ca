namespace Flux;

/// <summary>The "Sys" entry of every report's data: the date, the user, and the free items (page number, text,
/// bitmap, shape) that the designer offers as buttons</summary>
public class ReportSys
{
    [Rep] public string Date => DateTime.Now.ToShortDateString();
    [Rep] public string Time => DateTime.Now.ToShortTimeString();
    [Rep] public string User => Environment.UserName;
    [Rep] public RILabel PageNo => null;
    [Rep] public RILabel Text => null;
    [Rep] public RIBitmap Bitmap => null;
    [Rep] public RIShape Shape => null;
}
