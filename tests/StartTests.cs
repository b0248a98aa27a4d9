/*
 * Checks what starting the game leaves behind: the core module's players, vehicles and stages
 * registered in order, and the menus scene showing the title menu.
 */
using System.Linq;
using PetKar.CoreModule.Menus;
using PetKar.Entities;
using PetKar.Scenes;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly StartedGame game;

        public StartTests(StartedGame game)
        {
            this.game = game;
        }

        [Fact]
        public void StartLoadsTheModuleAndOpensTheTitle()
        {
            const string core = "fenberex.PetKAR.CoreModule:";
            // TestPlayer first, then Cat01 to Cat14 with two-digit numbers.
            var players = new[] { core + "TestPlayer" }.Concat(Enumerable.Range(1, 14).Select(i => core + "Cat" + i.ToString("00")));
            Assert.Equal(players, Player.Registry.GetAll().Select(id => id.ToString()));
            Assert.Equal(new[] { core + "TestVehicle" }, Vehicle.Registry.GetAll().Select(id => id.ToString()));
            Assert.Equal(new[] { core + "TestStage" }, Stage.Registry.GetAll().Select(id => id.ToString()));

            // Reads the tree kept by the fixture, as start-up left it.
            var menus = Assert.IsType<MenusScene>(game.Tree.CurrentScene);
            Assert.IsType<TitleMenu>(menus.GetNodeOrNull("ActiveMenu"));
        }
    }
}
