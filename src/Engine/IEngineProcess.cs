#region using...

using System;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// The game run by the loop: it takes posted events and processes one frame at a time.
  /// </summary>
  public interface IEngineProcess : IDisposable
  {
    #region properties

    bool IsRunning  { get; set; }
    bool IsFinished { get; }

    #endregion
    #region methods

    bool
    Initialize(IEngineContext context);

    bool
    Terminate(IEngineContext context);

    bool
    PostEvent(REvent evt);

    bool
    ProcessEvents(IEngineContext context);

    bool
    ProcessFrame(IEngineContext context);

    #endregion
  }
}
