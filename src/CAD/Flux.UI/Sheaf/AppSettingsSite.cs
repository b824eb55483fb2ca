using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>The site of the program's own settings (FX.Settings): the top of every inheritance chain, saved with
    /// the user's settings; its watchers hear of changes to the environment settings</summary>
    public class AppSettingsSite : ISheafSite, INotifyPropChanged
    {
        public Dictionary<SH, object> SHDict { get; set; } = [];
        public ISheafSite SHParent => null;
        public string SHName => FX.AppName;

        public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => mPCHandler += handler;
        public void PUnwatch(PropChangedHandler handler) => mPCHandler -= handler;
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

        PropChangedHandler mPCHandler;
    }
}
