#region using...

using System;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// The keys pressed, handed to the game as key events.
  /// </summary>
  public interface IEngineInput : IDisposable
  {
    #region methods

    /// <summary>
    /// Takes the keys pressed since the last call into the queue read by GetNextEvent.
    /// </summary>
    void
    UpdateInputState();

    /// <summary>
    /// The next key event, or null when there is none.
    /// </summary>
    REvent
    GetNextEvent();

    #endregion
  }
}
