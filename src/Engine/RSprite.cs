/*
 * Record for one sprite: its identifier, an origin point, a size, a transparency flag and the
 * image data as an opaque object. The properties are read-only, but Set replaces every field at
 * once, so an existing instance can be reassigned.
 */
#region using...

using System.Drawing;

using cStr = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  public sealed class RSprite
  {
    #region member variables	
    cStr.SpriteId mId;
    Size          mSize;
    Point         mOrigin;
    object        mSpriteData = null;
    bool          mIsTransparent = false;
    #endregion
    #region properties	

    public cStr.SpriteId Id
    {
      get { return mId; }
    }

    public Size Size
    {
      get { return mSize; }
    }

    public Point Origin
    {
      get { return mOrigin; }
    }

    public bool IsTransparent
    {
      get { return mIsTransparent; }
    }

    public object SpriteData
    {
      get { return mSpriteData; }
    }

  
    #endregion
    #region constructor - destructor

    /// <summary>
    /// The origin defaults to (0,0) when only a size is given.
    /// </summary>
    public RSprite(cStr.SpriteId id, Size size, bool transparent, object data)
    {
      Set(id, new Point(0,0), size, transparent, data);
    }

    public RSprite(cStr.SpriteId id, Point origin, Size size, bool transparent, object data)
    {
      Set(id, origin, size, transparent, data);
    }
    #endregion
    #region public methods

    /// <summary>
    /// Both constructors route through Set, so this is the single place the fields are assigned.
    /// </summary>
    public void
    Set(cStr.SpriteId id, Point origin, Size size, bool transparent, object data)
    {
      mId = id;
      mOrigin = origin;
      mSize = size;
      mIsTransparent = transparent;
      mSpriteData = data;
    }
    #endregion
  }
}
