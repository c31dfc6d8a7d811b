#region using...


#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// The engine parts of one game session, as the loop hands them to the game and its parts.
  /// </summary>
  public interface IEngineContext
  {
    #region properties

    IEngineResources Resources { get; }
    IEngine2D        Render2D  { get; }
    IEngineSound     Sound     { get; }
    IEngineInput     Input     { get; }
    IEngineProcess   Process   { get; }

    #endregion
  }
}
