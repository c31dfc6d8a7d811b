/*
 * Immutable message that carries an event kind and, depending on the constructor, a position, key
 * text, sprite code or screen. Each constructor fills only the fields that matter for its kind of
 * event.
 */
#region using...

using System.Drawing;
using cStr = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  public sealed class REvent
  {
    #region definitions
    public enum EventId
    {
      MouseClick,
      MouseUp,
      MouseMoved,
      MouseIn,
      MouseOut,
      KeyPress,
      Scroll,
      ChangeWeapon,
      FireWeapon,
      FullScreen,
      Pause,
      EndPause,
      Restart,
      SoundOn,
      SoundOff,
      Quit
    }
    #endregion
    #region member variables
    /// <summary>
    /// Fields the chosen constructor does not set keep their defaults: Position is (0,0) and Key is
    /// null. Code and Screen read as SplashScreen and GameScreen because those are the zero values,
    /// so only Id tells which fields are meaningful.
    /// </summary>
    EventId           mEventId;
    Point             mEventPos;
    string            mEventKey;
    cStr.SpriteId     mEventCode;
    cStr.ScreenId     mScreenId;
    #endregion
    #region properties

    public EventId  Id       { get { return mEventId; } }
    public Point    Position { get { return mEventPos; } }
    public string   Key      { get { return mEventKey; } }
    public cStr.SpriteId  Code     { get { return mEventCode; } }
    public cStr.ScreenId  Screen   { get { return mScreenId; } }
    
    #endregion
    #region constructor - destructor

    public REvent(EventId event_id)
    {
      mEventId = event_id;
    }

    /// <summary>
    /// A key string always produces a KeyPress event.
    /// </summary>
    public REvent(string key)
    {
      mEventId = EventId.KeyPress;
      mEventKey = key;
    }

    public REvent(EventId event_id, cStr.SpriteId code)
    {
      mEventId = event_id;
      mEventCode = code;
    }

    public REvent(EventId event_id, Point event_position)
    {
      mEventId = event_id;
      mEventPos = event_position;
    }
    
    public REvent(EventId event_id, Point event_position, cStr.ScreenId screen_id)
    {
      mEventId  = event_id;
      mScreenId = screen_id;
      mEventPos = event_position;
    }

    #endregion
  }
}
