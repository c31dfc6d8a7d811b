/*
 * Read-only record for one sound: its identifier, whether it repeats automatically, and its sound
 * data, kept as an opaque object stored exactly as given.
 */
#region using...


using cStr = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  public sealed class RSound
  {
    #region member variables	
    cStr.SoundId mId;
    object       mSoundData = null;
    bool         mIsAutoRepeat = false;
    #endregion
    #region properties	

    public cStr.SoundId Id
    {
      get { return mId; }
    }

    public bool IsAutoRepeat
    {
      get { return mIsAutoRepeat; }
    }

    public object SoundData
    {
      get { return mSoundData; }
    }
    #endregion
    #region constructor - destructor

    public RSound(cStr.SoundId id, bool autoRepeat, object data)
    {
      mId = id;
      mSoundData = data;
      mIsAutoRepeat = autoRepeat;
    }

    #endregion
  }
}
