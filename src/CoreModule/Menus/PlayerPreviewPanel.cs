/*
 * A player's preview panel that switches between a model preview and a scrollable list of profile
 * buttons. Each profile button carries its id as metadata. Picking one returns to the preview,
 * shows the profile's name on the profile button and emits ProfileSelected with the new and
 * previous ids, which the owner uses to disable taken profiles on the other panels.
 */
using Godot;
using System;
using PetKar.CoreModule;
using SpaceGameBase;

namespace PetKar.CoreModule.Menus
{
  public class PlayerPreviewPanel : PanelContainer
  {
    [Signal]
    public delegate void ProfileSelected(int id, int lastId);
    /// <summary>
    /// int.MinValue means no choice has been added yet; the first AddProfileChoice sets it, so that
    /// first entry counts as the starting selection.
    /// </summary>
    private int lastProfileChoice = int.MinValue;
    
    private TextureRect preview;
    private ScrollContainer profilesScroll;

    public void AddProfileChoice(string name, int id)
    {
      var button = new Button()
      {
        Text = name,
        Flat = true,
      };
      button.SetMeta("id", id);
      button.Connect("pressed", this, nameof(ProfileButtonSelected), new Godot.Collections.Array() {button});
      GetNode<ScrollContainer>("ProfilesContainer/ProfilesContainer").GetNode("Container").AddChild(button);
      if (lastProfileChoice == int.MinValue)
        lastProfileChoice = id;
    }

    public void SetProfileChoiceDisabled(int id, bool disabled)
    {
      Node container = GetNode<ScrollContainer>("ProfilesContainer/ProfilesContainer").GetNode("Container");
      // A linear search that stops at the first button with the id; an id that no button has
      // changes nothing. Every child must be a Button, because the cast assumes it.
      for (int i = 0; i < container.GetChildCount(); ++i)
      {
        Button btn = container.GetChild<Button>(i);
        int btnId = (int) btn.GetMeta("id");
        if (btnId == id)
        {
          btn.Disabled = disabled;
          return;
        }
      }
    }
    
    public override void _Ready()
    {
      preview = GetNode<TextureRect>("PreviewContainer/Preview");

      profilesScroll = GetNode<ScrollContainer>("ProfilesContainer/ProfilesContainer");
      
      GetNode<Button>("PreviewContainer/ProfileButton").Connect("pressed", this, nameof(ShowProfiles));
      GetNode<Button>("ProfilesContainer/ScrollUp").Connect("pressed", this, nameof(ScrollProfilesUp));
      GetNode<Button>("ProfilesContainer/ScrollDown").Connect("pressed", this, nameof(ScrollProfilesDown));
    }

    public void ProfileButtonSelected(Button button)
    {
      ShowPreview();
      GetNode<Button>("PreviewContainer/ProfileButton").Text = button.Text;
      int id = (int) button.GetMeta("id");
      EmitSignal(nameof(ProfileSelected), id, lastProfileChoice);
      // The id is stored after the emit so that listeners receive the previous id as lastId.
      lastProfileChoice = id;
    }

    public void ShowPreview()
    {
      GetNode<Control>("PreviewContainer").Visible = true;
      GetNode<Control>("ProfilesContainer").Visible = false;
    }

    public void ShowProfiles()
    {
      GetNode<Control>("PreviewContainer").Visible = false;
      GetNode<Control>("ProfilesContainer").Visible = true;
    }

    public void ScrollProfilesUp()
    {
      // One step is the first entry's height plus 4, so a 30 px button scrolls 34 px.
      profilesScroll.ScrollVertical -= (int)(profilesScroll.GetNode("Container").GetChild<Control>(0).RectSize.y + 4);
    }
    
    public void ScrollProfilesDown()
    {
      profilesScroll.ScrollVertical += (int)(profilesScroll.GetNode("Container").GetChild<Control>(0).RectSize.y + 4);
    }
  }
}
