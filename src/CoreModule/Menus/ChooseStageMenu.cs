/*
 * Lists the stages registered for one game mode as buttons and hands the chosen stage on to the
 * player setup menu. The menu scene must call Prepare with a "Mode" argument before the node is
 * ready, because _Ready reads Mode to set the header and to filter stages. Pressing a stage button
 * forwards both the mode and the stage id as arguments to the next menu.
 */
using Godot;
using PetKar.Entities;
using SpaceGameBase;
using SpaceGameBase.Util;
using System;
using System.Collections.Generic;
using PetKar.Scenes;

namespace PetKar.CoreModule.Menus
{
  public class ChooseStageMenu : Control, IPreparedMenu
  {
    public string Mode { get; private set; }
    
    public void Prepare(Dictionary<string, object> args)
    {
      Mode = args["Mode"].ToString();
    }

    public override void _Ready()
    {
      GetNode("Container/HeaderContainer/BackButton").Connect("pressed", this, nameof(GoBack));

      Label modeLabel = GetNode<Label>("Container/HeaderContainer/ModeLabel");
      modeLabel.Text = "MODE_" + Mode.ToUpper();

      var container = GetNode("Container/ContentsContainer/StagesContainer");
      foreach (ContextualId stageId in Stage.Registry.GetAll())
      {
        StageInfo info = Stage.Registry.Get(stageId);
        // The mode comparison is exact and case-sensitive, so "Trial" from the main menu matches
        // only stages registered with "Trial".
        if (info.Mode != Mode)
          continue;
        if (info.Debug && !EngineConstants.Debug)
          continue;

        Button btn = new Button();
        btn.Text = "STAGE_"+info.BaseTranslationKey+"_NAME";
        // The id is bound as a string because it travels through a signal binding;
        // ConfigurePlayersMenu parses it back into a ContextualId.
        btn.Connect("pressed", this, nameof(StageChosen), new Godot.Collections.Array(stageId.ToString()));
        container.AddChild(btn);
      }
    }

    public override void _Input(InputEvent @event)
    {
      if (GetParent<MenusScene>().IsTransitioning()) return;
      if (@event is InputEventJoypadButton jbtn)
      {
        if (jbtn.Pressed && jbtn.ButtonIndex == (int)JoystickList.Button0) // X
        {
          GoBack();
        }
      }
    }
    
    public void GoBack()
    {
      GetParent<MenusScene>().PopActiveMenu();
    }

    public void StageChosen(string stageId)
    {
      Log.Info("Stage chosen: "+stageId+" for mode " + Mode);
      GetParent<MenusScene>().AddActiveMenu(new ContextualId(ModuleConstants.Id, "ConfigurePlayers").ToString(), new Dictionary<string, object>()
      {
        {"Mode", Mode},
        {"Stage", stageId},
      });
    }
  }
}
