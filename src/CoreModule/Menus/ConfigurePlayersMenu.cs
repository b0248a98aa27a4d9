/*
 * Lets each connected player pick a character, a vehicle and a profile for the chosen mode and
 * stage, then builds the play scene and switches to it. _Ready creates one preview panel and one
 * empty PlayConfig per cursor, plus a button for every character and vehicle that is allowed in
 * this build. A click is credited to the player whose cursor was clicked last. Each selection
 * fills that player's PlayConfig, swaps the model in the panel's viewport and rechecks readiness,
 * which reveals the start banner once every entry has both parts. Profile picks are relayed to the
 * other panels so that no two players can hold the same profile.
 */
using System;
using System.Collections.Generic;
using Godot;
using PetKar.Entities;
using PetKar.Scenes;
using SpaceGameBase;
using SpaceGameBase.Util;
using Array = Godot.Collections.Array;

namespace PetKar.CoreModule.Menus
{
  public class ConfigurePlayersMenu : Control, IPreparedMenu
  {
    private PackedScene PlayerPreviewPanel_Scene = GD.Load<PackedScene>("res://module/"+ModuleConstants.Id+"/Menus/PlayerPreviewPanel.tscn");
    /// <summary>
    /// Panels are keyed by gamepad id, while players is filled in cursor order; the selection
    /// handlers use the same gamepad id to index both.
    /// </summary>
    private Dictionary<int, PlayerPreviewPanel> previewPanels = new Dictionary<int, PlayerPreviewPanel>();
    private List<PlayConfig> players = new List<PlayConfig>();

    public string Mode { get; private set; }
    public ContextualId StageId { get; private set; }
    
    public void Prepare(Dictionary<string, object> args)
    {
      Mode = args["Mode"].ToString();
      StageId = new ContextualId(args["Stage"].ToString());
    }

    public override void _Ready()
    {
      GetNode("Container/HeaderContainer/BackButton").Connect("pressed", this, nameof(GoBack));
      
      GetNode<Label>("Container/HeaderContainer/Title").Text = LocalizationManager.GetStringTranslation("MODE_"+Mode.ToUpper())
        + " - " + LocalizationManager.GetStringTranslation("STAGE_"+Stage.Registry.Get(StageId).BaseTranslationKey+"_NAME");
      // The rules button is kept only for the Trial mode; every other mode frees it.
      if (Mode != "Trial")
        GetNode("Container/HeaderContainer/RulesButton").QueueFree();

      var header = GetNode("Container/ChoicesContainer");
      var charContainer = header.GetNode("CharactersContainer/Container/Container");
      foreach (ContextualId playerInfoId in Player.Registry.GetAll())
      {
        PlayerInfo info = Player.Registry.Get(playerInfoId);
        if (info.Debug && !EngineConstants.Debug)
          continue;

        Button btn = new Button()
        {
          Icon = GD.Load<Texture>(info.CharacterSelectIcon),
          ExpandIcon = true,
          RectMinSize = new Vector2(64, 64)
        };
        btn.Connect("pressed", this, nameof(CharacterSelected), new Array(playerInfoId.ToString()));
        charContainer.AddChild(btn);
      }
      var vehContainer = header.GetNode("VehiclesContainer/Container/Container");
      foreach (ContextualId vehInfoId in Vehicle.Registry.GetAll())
      {
        VehicleInfo info = Vehicle.Registry.Get(vehInfoId);
        if (info.Debug && !EngineConstants.Debug)
          continue;

        Button btn = new Button()
        {
          Icon = GD.Load<Texture>(info.CharacterSelectIcon),
          ExpandIcon = true,
          RectMinSize = new Vector2(64, 64)
        };
        btn.Connect("pressed", this, nameof(VehicleSelected), new Array(vehInfoId.ToString()));
        vehContainer.AddChild(btn);
      }

      var playersContainer = GetNode("Container/PlayersContainer");
      foreach (VirtualCursor cursor in GetTree().Root.GetNode<Game>("Game").GetCursors())
      {
        // Players are numbered from one, so gamepad 0 shows "P1".
        string playerName = "P" + (cursor.GamepadId + 1);
        PlayerPreviewPanel panel = PlayerPreviewPanel_Scene.Instance<PlayerPreviewPanel>();
        // The -1 entry, named after the player, is added first and so becomes the panel's starting
        // profile choice; ids 0 to 8 are shared profiles.
        panel.AddProfileChoice(playerName, -1);
        panel.AddProfileChoice("Profile 1", 0);
        panel.AddProfileChoice("Profile 2", 1);
        panel.AddProfileChoice("Profile 3", 2);
        panel.AddProfileChoice("Profile 4", 3);
        panel.AddProfileChoice("Profile 5", 4);
        panel.AddProfileChoice("Profile 6", 5);
        panel.AddProfileChoice("Profile 7", 6);
        panel.AddProfileChoice("Profile 8", 7);
        panel.AddProfileChoice("Profile 9", 8);
        // The gamepad id is bound as the extra last argument, which matches ProfileSelected(id,
        // lastId, player).
        panel.Connect(nameof(PlayerPreviewPanel.ProfileSelected), this, nameof(ProfileSelected), new Array(cursor.GamepadId));
        players.Add(new PlayConfig());
        playersContainer.AddChild(panel);
        previewPanels.Add(cursor.GamepadId, panel);
      }

      Button startButton = GetNode<Button>("Container/StartBanner/Button");
      GetNode<Godot.Timer>("Container/StartBanner/FlickerTimer").Connect("timeout", new LambdaWrapper(() =>
      {
        startButton.Visible = !startButton.Visible;
      }), nameof(LambdaWrapper.Invoke));
      // The connection is deferred, so the scene swap runs at idle time rather than inside the
      // button's own press handling.
      startButton.Connect("pressed", this, nameof(StartPlayScene), null, (uint)ConnectFlags.Deferred);
    }

    public override void _Input(InputEvent @event)
    {
      if (GetParent<MenusScene>().IsTransitioning()) return;
      if (@event is InputEventJoypadButton jbtn)
      {
        if (jbtn.Pressed)
        {
          if (jbtn.ButtonIndex == (int)JoystickList.Button0) // X
          {
            GoBack();
          }
          else if (jbtn.ButtonIndex == (int)JoystickList.Start)
          {
            // Start works only once CheckReadyToStart has revealed the banner; the flicker timer
            // hides the button, not the banner.
            if (GetNode<Control>("Container/StartBanner").Visible)
              StartPlayScene();
          }
        }
      }
    }
    
    public void CharacterSelected(string charInfoKey)
    {
      // With no clicked cursor the input is credited to player 0; ids beyond the configured
      // players are ignored.
      int whichPlayer = VirtualCursor.LastClicked?.GamepadId ?? 0;
      if (whichPlayer >= players.Count) return;
      Log.Info($"Player {whichPlayer} selected character {charInfoKey}");

      PlayerInfo charInfo = Player.Registry.Get(new ContextualId(charInfoKey));
      PlayerPreviewPanel panel = previewPanels[whichPlayer];
      Viewport charViewport = panel.GetNode<Viewport>("PreviewContainer/Preview/Viewport");
      
      players[whichPlayer].Character = new ContextualId(charInfoKey);

      // The old character is either a direct child named Player or is reached through the
      // vehicle's Rider, so both places are cleared before a new one is added.
      if (charViewport.HasNode("Player"))
      {
        Node toDelete = charViewport.GetNode("Player");
        // The node is removed before QueueFree so the name Player is free at once; otherwise the
        // node added below could not take that name, and later HasNode lookups would miss it.
        charViewport.RemoveChild(toDelete);
        toDelete.QueueFree();
      }
      else
      {
        if (charViewport.HasNode("Vehicle"))
        {
          Vehicle vehicle = charViewport.GetNode<Vehicle>("Vehicle");
          Player toDelete = vehicle.Rider;
          vehicle.Rider = null;
          toDelete?.GetParent().RemoveChild(toDelete);
          toDelete?.QueueFree();
        }
      }
      
      Player player = GD.Load<PackedScene>(charInfo.ScenePath!).Instance<Player>();
      player.VehicleBraking = true;
      player.Translate(new Vector3(0, 8.5f, 0));
      // The next selection looks up this fixed name to remove the preview.
      player.Name = "Player";
      charViewport.AddChild(player);
      
      panel.GetNode<Label>("PreviewContainer/CharacterName").Text = LocalizationManager.GetStringTranslation("CHARACTER_" + charInfo.BaseTranslationKey + "_NAME");

      CheckReadyToStart();
    }

    public void VehicleSelected(string vehicleInfoKey)
    {
      int whichPlayer = VirtualCursor.LastClicked?.GamepadId ?? 0;
      if (whichPlayer >= players.Count) return;
      Log.Info($"Player {whichPlayer} selected vehicle {vehicleInfoKey}");
      
      VehicleInfo vehicleInfo = Vehicle.Registry.Get(new ContextualId(vehicleInfoKey));
      var panel = previewPanels[whichPlayer];
      Viewport charViewport = panel.GetNode<Viewport>("PreviewContainer/Preview/Viewport");

      players[whichPlayer].Vehicle = new ContextualId(vehicleInfoKey);
      
      if (charViewport.HasNode("Vehicle"))
      {
        Vehicle toDelete = charViewport.GetNode<Vehicle>("Vehicle");
        toDelete.Rider = null;
        charViewport.RemoveChild(toDelete);
        toDelete.QueueFree();
      }
      
      Vehicle vehicle = GD.Load<PackedScene>(vehicleInfo.ScenePath!).Instance<Vehicle>();
      vehicle.Name = "Vehicle";
      charViewport.AddChild(vehicle);
      
      panel.GetNode<Label>("PreviewContainer/VehicleName").Text = LocalizationManager.GetStringTranslation("VEHICLE_" + vehicleInfo.BaseTranslationKey + "_NAME");

      CheckReadyToStart();
    }

    /// <summary>
    /// A profile taken by one player is disabled for the others, and the one they left is enabled
    /// again. The unnamed entry (-1) is each player's own and stays enabled.
    /// </summary>
    public void ProfileSelected(int id, int lastId, int player)
    {
      foreach (var kvp in previewPanels)
      {
        if (kvp.Key == player)
          continue;
        
        // Example: if player 0 moves from profile 2 to profile 5, every other panel enables 2 and
        // disables 5. Going back to -1 only re-enables the old profile.
        kvp.Value.SetProfileChoiceDisabled(lastId, false);
        if (id != -1)
          kvp.Value.SetProfileChoiceDisabled(id, true);
      }
    }
    
    public void GoBack()
    {
      GetParent<MenusScene>().PopActiveMenu();
    }
    
    private void CheckReadyToStart()
    {
      // An empty player list passes the loop, so the banner shows at once when there are no
      // cursors.
      foreach (var player in players)
      {
        // A default ContextualId marks a choice that has not been made yet.
        if (player.Character == default || player.Vehicle == default)
          return;
      }
      
      GetNode<Control>("Container/StartBanner").Visible = true;
    }

    private void StartPlayScene()
    {
      MenusScene mscene = GetParent<MenusScene>();
      mscene.PopActiveMenu();

      PlayScene scene = GD.Load<PackedScene>("res://Scenes/PlayScene.tscn").Instance<PlayScene>();
      // The play scene receives an array copy of the configs.
      scene.playerConfig = players.ToArray();
      scene.StageId = StageId;
      scene.ReturnToScene = mscene;
      
      SceneTree tree = GetTree();
      // The menus scene is only removed from the root, not freed, so the play scene keeps a live
      // reference to it in ReturnToScene.
      tree.Root.RemoveChild(mscene);
      tree.Root.AddChild(scene);
    }
  }
}
