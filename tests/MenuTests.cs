/*
 * Drives the menu screens through pad input and direct button signals on fresh trees, checking
 * which menu sits under the ActiveMenu node after each step. Push and Press both run 15 frames
 * afterwards, so menu changes have settled before anything is read. LoadNext runs the scene
 * preload stage against temporary command-line arguments instead of a tree. Counter records
 * mouse-enter, mouse-exit and click events, so the cursor test can see what the pad cursor
 * touched.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using PetKar.CoreModule;
using PetKar.CoreModule.Menus;
using PetKar.Entities;
using PetKar.Scenes;
using SpaceGameBase.Util;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// Prefix for ids in the core module, as in Core + "TestStage".
        /// </summary>
        internal static readonly string Core = ModuleConstants.Id + ":";

        public MenuTests(StartedGame game)
        {
        }

        /// <summary>
        /// Counts mouse enter and exit notifications, and clicks that reach Click through a
        /// connected pressed signal.
        /// </summary>
        internal class Counter : Control
        {
            public int Entered, Exited, Clicks;

            public override void _Notification(int what)
            {
                if (what == NotificationMouseEnter)
                    Entered++;
                else if (what == NotificationMouseExit)
                    Exited++;
            }

            public void Click() => Clicks++;
        }

        internal static Node Active(MenusScene menus) => menus.GetNodeOrNull("ActiveMenu");

        internal static Control Push(MenusScene menus, string menu, string mode = null)
        {
            // Every pushed menu gets the test stage, plus a Mode that stays null unless one is
            // given.
            var args = new Dictionary<string, object> { { "Mode", mode }, { "Stage", Core + "TestStage" } };
            menus.AddActiveMenu(Core + menu, args);
            // 15 frames let the new menu replace the old one before ActiveMenu is looked up.
            Harness.Frames(menus.GetTree(), 15);
            return menus.GetNode<Control>("ActiveMenu");
        }

        private static void Press(SceneTree tree, int button)
        {
            Harness.Button(0, button, true);
            Harness.Button(0, button, false);
            Harness.Frames(tree, 15);
        }

        internal static Node LoadNext(params string[] args)
        {
            // The arguments are set only around the load and reset to empty afterwards, because OS
            // state outlives this test.
            OS.SetCmdlineArgs(args);
            var loading = new LoadingScene();
            // The stage runs on a LoadingScene that is never added to a tree; only the scene it
            // picks is returned.
            new PreloadNextSceneLoadStage { loadingScene = loading }.Load();
            OS.SetCmdlineArgs(new string[0]);
            return loading.nextScene;
        }

        [Fact]
        public void TitleFlashesThePromptAndStartOpensTheMainMenuOnce()
        {
            var tree = Harness.NewTree();
            var menus = Harness.Menus(tree);
            var prompt = Assert.IsType<TitleMenu>(Active(menus)).GetNode<Control>("PromptContainer/Prompt");
            var cursor = tree.Root.GetNode<Game>("Game").GetCursors()[0];
            Assert.False(cursor.Visible);
            // The prompt is hidden at frame 15 and then flips every 30 frames: shown at 45, hidden
            // at 75, shown at 105.
            Harness.Frames(tree, 15);
            foreach (bool lit in new[] { false, true, false, true })
            {
                Assert.Equal(lit, prompt.Visible);
                Harness.Frames(tree, 30);
            }

            // Button 11 is pressed twice, once with no frames in between and once through Press. A
            // single pop then returns to the title, which shows that only one main menu was
            // pushed.
            Harness.Button(0, 11, true);
            Harness.Button(0, 11, false);
            Press(tree, 11);
            Assert.IsType<MainMenu>(Active(menus));
            Assert.True(cursor.Visible);
            menus.PopActiveMenu();
            Harness.Frames(tree, 15);
            Assert.IsType<TitleMenu>(Active(menus));
        }

        [Fact]
        public void MainMenuOpensTheStageChoiceForTrialAndExplore()
        {
            var tree = Harness.NewTree();
            var menus = Harness.Menus(tree);
            var main = (MainMenu)Push(menus, "Main");
            // The options button leaves the main menu active.
            main.MenuButtonPressed(new Button { Name = "OptionsButton" });
            Harness.Frames(tree, 15);
            Assert.Same(main, Active(menus));
            foreach (string mode in new[] { "Trial", "Explore" })
            {
                main.MenuButtonPressed(new Button { Name = mode + "Button" });
                Harness.Frames(tree, 15);
                Assert.Equal(mode, Assert.IsType<ChooseStageMenu>(Active(menus)).Mode);
                menus.PopActiveMenu();
                Harness.Frames(tree, 15);
            }
        }

        [Fact]
        public void ChooseStageListsTheModesStagesOpensPlayerSetupAndGoesBack()
        {
            var tree = Harness.NewTree();
            var menus = Harness.Menus(tree);
            Button[] Stages(Node menu) =>
                menu.GetNode("Container/ContentsContainer/StagesContainer").GetChildren().OfType<Button>().ToArray();

            var choose = Push(menus, "ChooseStage", "Trial");
            var buttons = Stages(choose);
            // Trial lists exactly one stage, shown by its translation key; Explore, further down,
            // lists none.
            Assert.Equal(new[] { "STAGE_TESTSTAGE1_NAME" }, buttons.Select(b => b.Text));
            buttons[0].EmitSignal("pressed");
            Harness.Frames(tree, 15);
            var setup = Assert.IsType<ConfigurePlayersMenu>(Active(menus));
            Assert.Equal(("Trial", new ContextualId(Core + "TestStage")), (setup.Mode, setup.StageId));

            menus.PopActiveMenu();
            Harness.Frames(tree, 15);
            // Back from a stage list pushed straight over the title returns to the title, not to a
            // main menu.
            choose.GetNode("Container/HeaderContainer/BackButton").EmitSignal("pressed");
            Harness.Frames(tree, 15);
            Assert.IsType<TitleMenu>(Active(menus));

            Assert.Empty(Stages(Push(menus, "ChooseStage", "Explore")));
            // Button 0 on the pad also backs out of the stage choice.
            Press(tree, 0);
            Assert.IsType<TitleMenu>(Active(menus));
        }

        [Fact]
        public void PlayerSetupPreviewsThePicksAndStartsThePlayScene()
        {
            var tree = Harness.NewTree();
            var menus = Harness.Menus(tree);
            Push(menus, "ConfigurePlayers", "Trial");
            // Button 0 leaves player setup the same way.
            Press(tree, 0);
            Assert.IsType<TitleMenu>(Active(menus));

            var setup = Push(menus, "ConfigurePlayers", "Trial");
            var panel = Assert.Single(setup.GetNode("Container/PlayersContainer").GetChildren().OfType<PlayerPreviewPanel>());
            var banner = setup.GetNode<Control>("Container/StartBanner");
            const string choices = "Container/ChoicesContainer/{0}sContainer/Container/Container";
            // The fourth character choice is picked first; the start banner stays hidden until a
            // vehicle is picked as well.
            setup.GetNode(string.Format(choices, "Character")).GetChild(3).EmitSignal("pressed");
            Assert.False(banner.Visible);
            setup.GetNode(string.Format(choices, "Vehicle")).GetChild(0).EmitSignal("pressed");
            Assert.True(banner.Visible);
            var view = panel.GetNode("PreviewContainer/Preview/Viewport");
            Assert.IsAssignableFrom<Player>(view.GetNodeOrNull("Player"));
            Assert.IsAssignableFrom<Vehicle>(view.GetNodeOrNull("Vehicle"));
            Assert.Equal("Cat 3", panel.GetNode<Label>("PreviewContainer/CharacterName").Text);
            Assert.Equal("Test Vehicle", panel.GetNode<Label>("PreviewContainer/VehicleName").Text);
            // With a profile entry 30 high, one scroll-down step is expected to move the list by
            // 34.
            panel.GetNode("ProfilesContainer/ProfilesContainer/Container").GetChild<Button>(0).RectSize = new Vector2(200, 30);
            panel.GetNode("ProfilesContainer/ScrollDown").EmitSignal("pressed");
            Assert.Equal(34, panel.GetNode<ScrollContainer>("ProfilesContainer/ProfilesContainer").ScrollVertical);

            // Button 11, with both picks made, starts a PlayScene at the root that carries a
            // single config.
            Press(tree, 11);
            var play = Assert.Single(tree.Root.GetChildren().OfType<PlayScene>());
            Assert.Equal(new ContextualId(Core + "TestStage"), play.StageId);
            var config = Assert.Single(play.playerConfig);
            Assert.Equal(Core + "Cat03 " + Core + "TestVehicle", config.Character + " " + config.Vehicle);
        }

        [Fact]
        public void CommandLineStartsTheStageWithASlotPerPlayerAndACatInSlot0()
        {
            var play = Assert.IsType<PlayScene>(LoadNext("--stage=" + Core + "TestStage", "--player1=" + Core + "TestPlayer"));
            Assert.Equal(new ContextualId(Core + "TestStage"), play.StageId);
            // Two slots are made, and the player1 argument fills slot 1.
            Assert.Equal(2, play.playerConfig.Length);
            Assert.Equal(new ContextualId(Core + "TestPlayer"), play.playerConfig[1].Character);
            // Slot 0 is checked only after the scene joins a tree, where it must hold one of Cat01
            // through Cat14.
            Harness.NewTree().Root.AddChild(play);
            Assert.Matches("^" + Core + "Cat(0[1-9]|1[0-4])$", play.playerConfig[0].Character.ToString());
        }

        [Fact]
        public void PadCursorMovesHoversClicksAndScrolls()
        {
            var tree = Harness.NewTree();
            var menus = Harness.Menus(tree);
            var main = Push(menus, "Main");
            var cursor = tree.Root.GetNode<Game>("Game").GetCursors()[0];
            // The hover target spans x 520 to 560 and the scroll area spans x 580 to 640, both on
            // the cursor's path to the right.
            var hover = new Counter { RectPosition = new Vector2(520, 290), RectSize = new Vector2(40, 20) };
            var scroll = new ScrollContainer { RectPosition = new Vector2(580, 280), RectSize = new Vector2(60, 40) };
            var button = new Button { RectSize = scroll.RectSize };
            button.Connect("pressed", hover, nameof(Counter.Click));
            scroll.AddChild(button);
            main.AddChild(hover);
            main.AddChild(scroll);

            // Axis 0 held at full for 12 frames carries the cursor to x 612, over the scroll area.
            // On the way it crosses the counter, so the counter is entered and left the same
            // number of times.
            Harness.Axis(0, 0, 1);
            Harness.Frames(tree, 12);
            // Releasing button 1 here makes sure it starts out up before the click below.
            Harness.Button(0, 1, false);
            Harness.Axis(0, 0, 0);
            Harness.Frames(tree, 1);
            Assert.Equal(612, cursor.Position.x, 1);
            Assert.True(hover.Entered > 0);
            Assert.Equal(hover.Entered, hover.Exited);

            // Holding button 1 does not click, and the click lands on release. Axis 3, held during
            // those 2 frames, scrolls the container by 100.
            Harness.Button(0, 1, true);
            Harness.Axis(0, 3, 1);
            Harness.Frames(tree, 2);
            Assert.Equal(0, hover.Clicks);
            Harness.Button(0, 1, false);
            Harness.Axis(0, 3, 0);
            Harness.Frames(tree, 1);
            Assert.Equal(1, hover.Clicks);
            Assert.Equal(100, scroll.ScrollVertical);
        }
    }
}
