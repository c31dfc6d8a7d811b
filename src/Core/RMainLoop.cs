/*
 * Program entry point. It creates the game process, the main form, the sound player, the resource
 * loader and the core loop. It then wires these into the core loop, shows the window, runs the
 * loop and disposes every part. Application.Exit is called in the finally block, whether or not an
 * exception was raised.
 */
#region using...

using System;
using System.Diagnostics;
using System.Windows.Forms;

using cStr = Cyneren.Nerdkill.Engine.RConstants;
using Sp = Cyneren.Nerdkill.Engine.RConstants.SpriteId;
using So = Cyneren.Nerdkill.Engine.RConstants.SoundId;

using Cyneren.Nerdkill.Engine;
using Cyneren.Nerdkill.Gameplay;
using Cyneren.Nerdkill.Resources;
using Rp = Cyneren.Nerdkill.Platform.RPocketSound;
using Cyneren.Nerdkill.Platform;

#endregion

namespace Cyneren.Nerdkill.Core
{
  public sealed class RMainLoop
  {
    #region member variables
    
    IEngineProcess    mNerdProcess = null;
    IEngine2D         m2DWindow = null;
    IEngineSound      mSound = null;
    IEngineInput      mInput = null;
    IEngineResources  mResourcerer = null;
    RCoreLoop         mCoreLoop = null;

    #endregion
    #region main

    public static void
    Main()
    {
      RMainLoop wMainLoop = new RMainLoop();
      try
      {
        if (wMainLoop.Init())
          wMainLoop.Run();
        wMainLoop.Dispose();
      }
      catch (Exception)
      {
      }
      finally
      {
        System.Windows.Forms.Application.Exit();
      }
    }
    #endregion
    #region constructor - destructor

    public RMainLoop()
    {
    }

    #endregion
    #region public methods

    public bool
    Init()
    {
      mNerdProcess = new RGameNerdkill();
      m2DWindow    = new RMainForm();
      // The form serves as both renderer and input source, so both fields refer to the same
      // object.
      mInput       = (IEngineInput)m2DWindow;
      mSound       = new Rp.RSoundPlayer();
      mCoreLoop    = new RCoreLoop();
      mResourcerer = new Resourcerer();
      return true;
    }

    public bool
    Dispose()
    {
      mResourcerer.Dispose();
      mCoreLoop.Dispose();
      mSound.Dispose();
      mInput.Dispose();
      m2DWindow.Dispose();
      mNerdProcess.Dispose();
      
      // Fields are cleared after disposal so the disposed objects are no longer referenced.
      mResourcerer = null;
      mCoreLoop    = null;
      mSound       = null;
      mInput       = null;
      m2DWindow    = null;
      mNerdProcess = null;
      return true;
    }

    public bool
    Run()
    {
      // Loop calls into each of these parts, so all five must be set before it starts.
      mCoreLoop.Process   = mNerdProcess;
      mCoreLoop.Render2D  = m2DWindow;
      mCoreLoop.Sound     = mSound;
      mCoreLoop.Input     = mInput;
      mCoreLoop.Resources = mResourcerer;
      
      // The window is shown before Loop, which begins by displaying the splash screen.
      m2DWindow.ShowWindow();

      return mCoreLoop.Loop();
    }
    #endregion
  }
}
