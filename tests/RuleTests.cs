/*
 * Checks the rules the menus and play scene rest on: how ContextualId splits and compares, how
 * Registry orders and rejects ids, the localization fallback, which scene a set of launch
 * arguments opens, how HoverManager counts cursors, and how profile choices lock out other
 * players. The tests share the started game of the "Game" collection, so the joypad test removes
 * the pad it adds before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using PetKar.CoreModule.Menus;
using PetKar.Scenes;
using SpaceGameBase;
using SpaceGameBase.Util;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class RuleTests
    {
        /// <summary>
        /// Prefix that turns short names into full ids, taken from MenuTests so both classes build
        /// the same ids.
        /// </summary>
        private static readonly string Core = MenuTests.Core;

        /// <summary>
        /// The fixture is only requested, not kept, so the game is started before these tests run.
        /// </summary>
        public RuleTests(StartedGame game)
        {
        }

        [Fact]
        public void ContextualIdParsesAtTheFirstColonAndComparesByValue()
        {
            // Only the first colon separates context from name, so "a:b:c" equals the pair ("a",
            // "b:c") and prints back unchanged.
            var id = new ContextualId("a:b:c");
            var same = new ContextualId("a", "b:c");
            Assert.Equal("a:b:c", id.ToString());
            Assert.Equal(same, new ContextualId(same.ToString()));
            Assert.True(id == same && !(id != same) && id.Equals((object)same));
            Assert.Equal(same.GetHashCode(), id.GetHashCode());
            // A different name and default both compare unequal, while a parameterless instance
            // equals default.
            Assert.True(id != new ContextualId("a", "b") && id != default && new ContextualId() == default);
            // Text with no colon cannot be split and is rejected.
            Assert.Throws<FormatException>(() => new ContextualId("ab"));
        }

        [Fact]
        public void RegistryKeepsTheOrderAddedAndRejectsUnknownAndDuplicateIds()
        {
            var registry = new Registry<int>("test");
            var b = new ContextualId("m", "b");
            var a = new ContextualId("m", "a");
            registry.Add(b, 2);
            registry.Add(a, 1);
            // GetAll lists ids in the order they were added, b before a, not sorted.
            Assert.Equal(new[] { b, a }, registry.GetAll());
            // A freshly parsed id finds the entry, so lookup goes by value and not by the instance
            // that was added.
            Assert.Equal(1, registry.Get(new ContextualId("m:a")));
            Assert.Throws<KeyNotFoundException>(() => registry.Get(new ContextualId("m:c")));
            Assert.Throws<ArgumentException>(() => registry.Add(a, 3));
        }

        [Fact]
        public void LocalizationGivesTheTextOrTheKeyBack()
        {
            Assert.Equal("Trial", LocalizationManager.GetStringTranslation("MODE_TRIAL"));
            // An unknown key comes back unchanged instead of throwing.
            Assert.Equal("NO_SUCH_KEY", LocalizationManager.GetStringTranslation("NO_SUCH_KEY"));
        }

        [Fact]
        public void LoadingOpensPreparedMenusWithoutAStageAndSizesSlotsByTheHighestPlayer()
        {
            var menus = Assert.IsType<MenusScene>(MenuTests.LoadNext("--player1=" + Core + "Cat01"));
            Assert.IsType<TitleMenu>(MenuTests.Active(menus));

            // Adding a stage argument opens the play scene instead, whatever order the arguments
            // come in.
            var play = Assert.IsType<PlayScene>(MenuTests.LoadNext(
                "--player3=" + Core + "Cat01", "--stage=" + Core + "TestStage", "--player1=" + Core + "Cat02"));
            // Slots are indexed by player number, so player3 makes four entries and slots 0 and 2
            // stay null.
            Assert.Equal(new[] { null, Core + "Cat02", null, Core + "Cat01" }, play.playerConfig.Select(p => p?.Character.ToString()));
        }

        [Fact]
        public void HoverEntersOnceAndExitsWhenTheLastCursorLeaves()
        {
            var hovers = new HoverManager();
            var one = new MenuTests.Counter();
            var other = new MenuTests.Counter();
            var first = new VirtualCursor();
            var second = new VirtualCursor { GamepadId = 1 };
            hovers.Movement(first, _ => one);
            hovers.Movement(second, _ => one);
            // Two cursors over one target enter it once, and clearing only the first leaves it
            // hovered by the second.
            hovers.Clear(first);
            Assert.Equal((1, 0), (one.Entered, one.Exited));
            // Moving the last cursor away exits the old target and enters the new one.
            hovers.Movement(second, _ => other);
            Assert.Equal((1, 1), (one.Entered, one.Exited));
            hovers.Clear(second);
            // The second clear does nothing more, so the target has exited once.
            hovers.Clear(second);
            Assert.Equal((1, 1), (other.Entered, other.Exited));
        }

        [Fact]
        public void ProfileTakenByOnePlayerIsDisabledForTheOthersAndFreedWhenLeft()
        {
            // A second gamepad is connected so the setup menu shows two player panels.
            Input.JoyConnectionChanged(1, true, "", "");
            try
            {
                var menus = Harness.Menus(Harness.NewTree());
                var setup = MenuTests.Push(menus, "ConfigurePlayers", "Trial");
                var panels = setup.GetNode("Container/PlayersContainer").GetChildren().OfType<PlayerPreviewPanel>().ToArray();
                Assert.Equal(2, panels.Length);
                // Finds a panel's profile button by its "id" meta value.
                Button Profile(int panel, int id) => panels[panel].GetNode("ProfilesContainer/ProfilesContainer/Container")
                    .GetChildren().OfType<Button>().Single(b => (int)b.GetMeta("id") == id);

                Profile(0, 2).EmitSignal("pressed");
                Assert.True(Profile(1, 2).Disabled);
                Assert.False(Profile(0, 2).Disabled);
                // Switching panel 0 to profile 5 frees profile 2 for panel 1 and locks 5 instead.
                Profile(0, 5).EmitSignal("pressed");
                Assert.False(Profile(1, 2).Disabled);
                Assert.True(Profile(1, 5).Disabled);
                // Choosing -1 releases the held profile, and -1 stays enabled on the other panel.
                Profile(0, -1).EmitSignal("pressed");
                Assert.False(Profile(1, 5).Disabled);
                Assert.False(Profile(1, -1).Disabled);
            }
            finally
            {
                // Disconnected in finally so the extra pad does not outlast this test.
                Input.JoyConnectionChanged(1, false, "", "");
            }
        }
    }
}
