/*
 * Title screen that blinks a prompt every half second until Start is pressed on a gamepad. It then
 * keeps the prompt lit and opens the main menu, after a one-second delay outside debug builds.
 */
using Godot;
using PetKar.Scenes;
using SpaceGameBase;
using SpaceGameBase.Util;

namespace PetKar.CoreModule.Menus
{
  public class TitleMenu : VBoxContainer
  {
    private Control prompt;
    private Timer promptTimer;
    
    public override void _EnterTree()
    {
      // The timer is null on the first entry because _Ready has not run yet, and Autostart covers
      // that case; on later entries this restarts the blinking.
      promptTimer?.Start(-1f);

      GetTree().Root.GetNode<Game>("Game").HideCursors();
    }

    public override void _Ready()
    {
      prompt = GetNode<Control>("PromptContainer/Prompt");

      promptTimer = new Timer()
      {
        Name = "PromptFlashTimer",
        WaitTime = 0.5f,
        OneShot = false,
        Autostart = true,
      };
      promptTimer.Connect("timeout", this, nameof(FlashPrompt));
      AddChild(promptTimer);
    }

    public override void _Input(InputEvent @event)
    {
      if (GetParent<MenusScene>().IsTransitioning()) return;
      if (@event is InputEventJoypadButton jbtn)
      {
        // A stopped timer marks a press that was already handled, so repeated Start presses during
        // the delay are ignored.
        if (jbtn.ButtonIndex == (int) JoystickList.Start && jbtn.Pressed && !promptTimer.IsStopped())
        {
          promptTimer.Stop();
          prompt.Visible = true;

          if (!EngineConstants.Debug)
            GetTree().CreateTimer(1, true).Connect(@"timeout", this, nameof(GoToMainMenu));
          else
            GoToMainMenu();
        }
      }
    }

    public void FlashPrompt()
    {
      prompt.Visible = !prompt.Visible;
      Log.Verbose("flash");
    }

    private void GoToMainMenu()
    {
      GetParent<MenusScene>().AddActiveMenu(new ContextualId(ModuleConstants.Id, "Main").ToString(), null);
    }
  }
}
