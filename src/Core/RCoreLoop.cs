/*
 * Drives one game session. It gives itself as context to the resource loader and the renderer,
 * then loads sounds and sprites behind a splash screen. It plays the intro sound to its end, then
 * runs a loop that reads input, lets the game process handle events and build a frame, paces the
 * frame and presents the buffers. All five engine parts are set through the properties and must be
 * assigned before Loop is called.
 */
#region using...

using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

using cStr = Cyneren.Nerdkill.Engine.RConstants;
using Sp = Cyneren.Nerdkill.Engine.RConstants.SpriteId;
using So = Cyneren.Nerdkill.Engine.RConstants.SoundId;

using Cyneren.Nerdkill.Engine;
using Cyneren.Nerdkill.Gameplay;
using Cyneren.Nerdkill.Resources;

#endregion

namespace Cyneren.Nerdkill.Core
{
  public sealed class RCoreLoop : IDisposable, IEngineContext
  {
    #region member variables	
    IEngineResources mResourcerer = null;
    IEngine2D        mRender2D = null;
    IEngineSound     mSound = null;
    IEngineInput     mInput = null;
    IEngineProcess   mProcess = null;
    
    /// <summary>
    /// Tick count, in milliseconds, at which the current frame interval began.
    /// </summary>
    int              mTickPoint;
    #endregion
    #region properties	

    public IEngineResources
    Resources
    {
      set { mResourcerer = value; }
      get { return mResourcerer; }
    }
    public IEngine2D
    Render2D
    {
      set { mRender2D = value; }
      get { return mRender2D; }
    }
    public IEngineSound
    Sound
    {
      set { mSound = value; }
      get { return mSound; }
    }
    public IEngineInput
    Input
    {
      set { mInput = value; }
      get { return mInput; }
    }
    public IEngineProcess
    Process
    {
      set { mProcess = value; }
      get { return mProcess; }
    }
    
    #endregion
    #region constructor - destructor

    public RCoreLoop()
    {
    }

    #endregion
    #region public IEngineContext methods	
    public bool
    Loop()
    {
      mResourcerer.SetContext(this);
      mRender2D.SetContext(this);
      mRender2D.ShowPauseScreen(false);
      mRender2D.ShowSplashScreen(true);
      
      mResourcerer.LoadSounds();
      Application.DoEvents();
      
      mProcess.Initialize(this);
      // If sprite loading fails, IsRunning stays false, so the loop body is skipped but Terminate
      // still runs.
      mProcess.IsRunning = mResourcerer.LoadSprites();
      Application.DoEvents();
      
      mInput.UpdateInputState();
      mSound.Play(mResourcerer.GetSound(cStr.SoundId.NerdIn));
      mSound.Wait(mResourcerer.GetSound(cStr.SoundId.NerdIn));
      
      mRender2D.ShowSplashScreen(false);
      // The pacing clock starts only after loading and the intro sound, so that wait does not
      // count against the first frame.
      initFrameRateControl();
      while (mProcess.IsRunning && !mProcess.IsFinished)
      {
        // Without focus, no frame is processed or drawn, but messages are still pumped so focus
        // can return.
        if (!mRender2D.FocusLost)
        {
          if (mRender2D.MustReloadSprites)
          {
            // A failed reload ends the session, which still leaves full screen and calls
            // Terminate.
            if (!mResourcerer.LoadSprites())
              break;
            mRender2D.MustReloadSprites = false;
          }
          mInput.UpdateInputState();
          mProcess.ProcessEvents(this);
          

          mProcess.ProcessFrame(this);
          controlFrameRate();

          mRender2D.SwapBuffers();
          mRender2D.UpdateBuffer();
        }
        Application.DoEvents();
      }
      if (mRender2D.IsFullScreen)
        mRender2D.SetFullScreen(false);
      
      mProcess.Terminate(this);
      return true;
    }
    
    public void
    Dispose()
    {
    }
    
    private void
    initFrameRateControl()
    {
      mTickPoint = System.Environment.TickCount;
    }
    
    private void
    controlFrameRate()
    {
      // Sleeps off what remains of FrameDuration since mTickPoint. With 125 ms and 40 ms spent, e
      // is 85 and the thread sleeps 85 ms. With 150 ms spent, e is -25, so there is no sleep and
      // the clock restarts at c; late frames are not made up.
      int c = System.Environment.TickCount;
      int d = (c - mTickPoint);
      int e = (int)(cStr.FrameDuration - d);
      if (e > 0)
      {
        Thread.Sleep(e);
        mTickPoint = System.Environment.TickCount;
      }
      else
      {
        mTickPoint = c;
      }
    }
    #endregion
  }
}
