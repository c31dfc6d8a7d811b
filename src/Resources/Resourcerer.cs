#region using...

using System;
using System.Drawing;
using System.IO;
using System.Reflection;

using cStr = Cyneren.Nerdkill.Engine.RConstants;
using Sp = Cyneren.Nerdkill.Engine.RConstants.SpriteId;
using So = Cyneren.Nerdkill.Engine.RConstants.SoundId;

using Cyneren.Nerdkill.Engine;

#endregion

namespace Cyneren.Nerdkill.Resources
{
  /// <summary>
  /// Loads the sounds and sprites embedded in the program, one file an id: "NerdIn.wav",
  /// "DeadAhVariant3.wav", "NerdFix.png". A two-frame sprite's image holds both frames side by side.
  /// </summary>
  public sealed class Resourcerer : IEngineResources
  {
    #region member variables

    /// <summary>
    /// Sprites with two frames: the weapon buttons (normal, selected), the live nerds and the
    /// bulldozer (toggled each frame), and the coke can (can, then its explosion).
    /// </summary>
    static readonly Sp[] kTwoFrameSprites = {
      Sp.NerdFix, Sp.NerdMovLeft, Sp.NerdMovRight, Sp.NerdMovUp, Sp.NerdMovDown, Sp.NerdElec,
      Sp.WeaponGun, Sp.WeaponUzi, Sp.WeaponMine, Sp.WeaponElec, Sp.WeaponBull, Sp.WeaponCoke,
      Sp.WeaponDynamite, Sp.WeaponFlag, Sp.Bulldozer, Sp.CokeCan
    };
    /// <summary>
    /// Sprites drawn under all the others, so not through the colour key.
    /// </summary>
    static readonly Sp[] kOpaqueSprites = { Sp.SplashScreen, Sp.MainBackground, Sp.MenuBackground };

    IEngineContext mContext = null;
    RSound[,]      mSounds = new RSound[Enum.GetValues(typeof(So)).Length, cStr.NbSoundDeadAh];
    RSprite[,]     mSprites = new RSprite[Enum.GetValues(typeof(Sp)).Length, 2];

    #endregion
    #region constructor - destructor

    public Resourcerer()
    {
    }

    #endregion
    #region public IEngineResources methods

    public void
    SetContext(IEngineContext context)
    {
      mContext = context;
    }

    /// <summary>
    /// Without a sound device no buffer is made, so each sound has no data and plays as nothing.
    /// </summary>
    public void
    LoadSounds()
    {
      foreach (So id in Enum.GetValues(typeof(So)))
      {
        int count = (id == So.FunVariant) ? cStr.NbSoundFun :
                    (id == So.DeadAhVariant) ? cStr.NbSoundDeadAh : 1;
        for (int variant = 0; variant < count; variant++)
        {
          object data = null;
          if (mContext.Sound.HasSound)
            data = mContext.Sound.CreateBuffer(
              openResource(id.ToString() + (count > 1 ? variant.ToString() : "") + ".wav"));
          mSounds[(int)id, variant] = new RSound(id, id == So.UziRepeat || id == So.BullRepeat, data);
        }
      }
    }

    /// <summary>
    /// Called again when the renderer has lost its sprites: the same RSprite objects are refilled.
    /// </summary>
    public bool
    LoadSprites()
    {
      try
      {
        foreach (Sp id in Enum.GetValues(typeof(Sp)))
        {
          Bitmap bitmap;
          using (Image image = Image.FromStream(openResource(id.ToString() + ".png")))
            bitmap = new Bitmap(image);
          int frames = (Array.IndexOf(kTwoFrameSprites, id) >= 0) ? 2 : 1;
          bool transparent = Array.IndexOf(kOpaqueSprites, id) < 0;
          Size size = new Size(bitmap.Width / frames, bitmap.Height);
          
          for (int frame = 0; frame < frames; frame++)
          {
            RSprite sprite = mSprites[(int)id, frame];
            Point origin = new Point(frame * size.Width, 0);
            if (sprite == null)
              mSprites[(int)id, frame] = new RSprite(id, origin, size, transparent, bitmap);
            else
            {
              disposeBitmap(sprite);
              sprite.Set(id, origin, size, transparent, bitmap);
            }
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    public RSound
    GetSound(cStr.SoundId id)
    {
      return GetSound(id, 0);
    }

    public RSound
    GetSound(cStr.SoundId id, int variant)
    {
      return mSounds[(int)id, variant];
    }

    public RSprite
    GetSprite(cStr.SpriteId id)
    {
      return GetSprite(id, 0);
    }

    public RSprite
    GetSprite(cStr.SpriteId id, int frame)
    {
      return mSprites[(int)id, frame];
    }

    public void
    Dispose()
    {
      foreach (RSound sound in mSounds)
      {
        if (sound != null && sound.SoundData != null)
          mContext.Sound.DisposeBuffer(sound.SoundData);
      }
      foreach (RSprite sprite in mSprites)
      {
        if (sprite != null)
          disposeBitmap(sprite);
      }
    }

    #endregion
    #region private methods

    /// <summary>
    /// The stream stays open: a sound buffer reads it as it plays.
    /// </summary>
    private Stream
    openResource(string name)
    {
      Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
      if (stream == null)
        throw new FileNotFoundException("Missing resource", name);
      return stream;
    }

    /// <summary>
    /// Both frames of a sprite share a bitmap; disposing it twice does no harm.
    /// </summary>
    private static void
    disposeBitmap(RSprite sprite)
    {
      ((Bitmap)sprite.SpriteData).Dispose();
    }

    #endregion
  }
}
