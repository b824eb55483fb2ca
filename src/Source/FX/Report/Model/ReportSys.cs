namespace Flux;

/// <summary>The "Sys" entry of every report's data: the date, the user, and the free items (page number, text,
/// bitmap, shape) that the designer offers as buttons</summary>
public class ReportSys
{
    [Rep("Date")] public string Date => DateTime.Now.ToShortDateString();
    [Rep(6240)] public string Time => DateTime.Now.ToShortTimeString();
    [Rep("User")] public string User => Environment.UserName;
    [Rep("Page number")] public RILabel PageNo => null;
    [Rep("Text")] public RILabel Text => null;
    [Rep("Bitmap")] public RIBitmap Bitmap => null;
    [Rep("Shape")] public RIShape Shape => null;
}
