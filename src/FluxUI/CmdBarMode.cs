/*
 * Spring-loads a command on the bar for a using scope.
 */
using System;

namespace Flux
{
  public class CmdBarMode : IDisposable
  {
    public CmdBarMode(ECmd cmd)
    {
      CmdBar.SpringLoadedMode = cmd;
    }
    public void Dispose()
    {
      CmdBar.SpringLoadedMode = ECmd.None;
    }
  }
}
