/*
 * Registers this module's characters, vehicle and stage with the shared registries once all
 * modules are loaded, and subscribes to the menu preparation event. When that event fires, the
 * four menu scenes are added to the sending menus scene under ids built from the module id, and
 * the title menu is made active. The menus use these registered ids to open each other.
 */
using System;
using Godot;
using PetKar.Entities;
using SpaceGameBase;
using SpaceGameBase.Util;
using Action = System.Action;

namespace PetKar.CoreModule
{
  public class Module : SpaceGameBase.Module
  {
    public override void AfterModulesLoaded()
    {
      Events.SceneEvents.PrepareMenus.Event += PrepareMenus;

      // The menus list debug entries only in debug builds.
      Player.Registry.Add(new ContextualId(ModuleConstants.Id, "TestPlayer"), new PlayerInfo()
      {
        Debug = true,
        BaseTranslationKey = "TESTCHARACTER",
        CharacterSelectIcon = "res://icon.png",
        ScenePath = "res://Entities/Player.tscn"
      });
      for (int i = 1; i <= ModuleConstants.CatCount; ++i)
      {
        // Keys and scene paths use two-digit numbers while the icon file uses the plain number: i
        // = 3 gives Cat03, CAT_03, Cat03.tscn and T_Cat_color_3.TGA.
        string iStr = i.ToString("00");
        Player.Registry.Add(new ContextualId(ModuleConstants.Id, "Cat"+iStr), new PlayerInfo()
        {
          Debug = false,
          BaseTranslationKey = "CAT_"+i.ToString("00"),
          CharacterSelectIcon = $"res://module/{ModuleConstants.Id}/Entities/Players/Cat/T_Cat_color_{i}.TGA",
          ScenePath = $"res://module/{ModuleConstants.Id}/Entities/Players/Cat{iStr}.tscn"
        });
      }
      
      Vehicle.Registry.Add(new ContextualId(ModuleConstants.Id, "TestVehicle"), new VehicleInfo()
      {
        Debug = true,
        BaseTranslationKey = "TESTVEHICLE",
        CharacterSelectIcon = "res://icon.png",
        ScenePath = "res://module/" + ModuleConstants.Id + "/Vehicles/TestAirVehicle.tscn"
      });

      // Mode must match the string the main menu passes, here Trial, for the stage to be listed.
      Stage.Registry.Add(new ContextualId(ModuleConstants.Id, "TestStage"), new StageInfo()
      {
        Mode = "Trial",
        Debug = true,
        BaseTranslationKey = "TESTSTAGE1",
        ScenePath = "res://module/" + ModuleConstants.Id + "/Stages/TestStage.tscn"
      });
    }
    
    private void PrepareMenus(object sender, EventArgs args)
    {
      Scenes.MenusScene menusScene = sender as Scenes.MenusScene;
      
      menusScene.AddMenu(new ContextualId(ModuleConstants.Id, "Title").ToString(), GD.Load<PackedScene>("res://module/" + ModuleConstants.Id + "/Menus/TitleMenu.tscn"));
      menusScene.AddMenu(new ContextualId(ModuleConstants.Id, "Main").ToString(), GD.Load<PackedScene>("res://module/" + ModuleConstants.Id + "/Menus/MainMenu.tscn"));
      menusScene.AddMenu(new ContextualId(ModuleConstants.Id, "ChooseStage").ToString(), GD.Load<PackedScene>("res://module/" + ModuleConstants.Id + "/Menus/ChooseStageMenu.tscn"));
      menusScene.AddMenu(new ContextualId(ModuleConstants.Id, "ConfigurePlayers").ToString(), GD.Load<PackedScene>("res://module/" + ModuleConstants.Id + "/Menus/ConfigurePlayersMenu.tscn"));

      // The title menu is activated after all four AddMenu calls, so every menu is registered
      // before any is opened.
      menusScene.AddActiveMenu(new ContextualId(ModuleConstants.Id, "Title").ToString(), null);
    }
  }

  class ModuleConstants
  {
    public static readonly string Id = "fenberex.PetKAR.CoreModule";

    public static readonly int StatCap = 20;
    public static readonly int CatCount = 14;
  }
}
