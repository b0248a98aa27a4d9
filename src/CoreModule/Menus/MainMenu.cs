/*
 * Entry menu that shows the gamepad cursors and routes its buttons by node name. Trial and Explore
 * open the stage chooser and pass the matching mode as its "Mode" argument.
 */
using Godot;
using System;
using System.Collections.Generic;
using PetKar.Scenes;
using SpaceGameBase;
using SpaceGameBase.Util;

namespace PetKar.CoreModule.Menus
{
  public class MainMenu : Control
  {
    public override void _EnterTree()
    {
      GetTree().Root.GetNode<Game>("Game").ShowCursors();
    }
    
    public override void _Ready()
    {
      // Only buttons one level inside a VBoxContainer child of ButtonsContainer are wired; buttons
      // placed anywhere else get no handler.
      foreach (Node node in GetNode("ButtonsContainer").GetChildren())
      {
        if (node is VBoxContainer vbox)
        {
          foreach (Node buttonNode in vbox.GetChildren())
          {
            if (buttonNode is BaseButton button)
            {
              // The button itself is bound so that one handler can tell the buttons apart by Name.
              button.Connect("pressed", this, nameof(MenuButtonPressed),
                new Godot.Collections.Array() {button});
            }
          }
        }
      }
    }

    public void MenuButtonPressed(BaseButton button)
    {
      Log.Debug("Main menu button pressed: " + button.Name);
      // Unknown names fall through the switch without effect.
      switch (button.Name)
      {
        case "TrialButton":
          GetParent<MenusScene>().AddActiveMenu(new ContextualId(ModuleConstants.Id, "ChooseStage").ToString(), new Dictionary<string, object>()
          {
            {"Mode", "Trial"},
          });
          break;
        case "ExploreButton":
          GetParent<MenusScene>().AddActiveMenu(new ContextualId(ModuleConstants.Id, "ChooseStage").ToString(), new Dictionary<string, object>()
          {
            {"Mode", "Explore"},
          });
          break;
        case "MinigamesButton":
          break;
        case "OptionsButton":
          break;
        case "ProfilesButton":
          break;
        case "ExtrasButton":
          break;
      }
    }
  }
}
