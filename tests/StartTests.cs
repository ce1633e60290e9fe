/*
 * Starts the game inside Play.Run and checks start-up: content and both maps loaded, the title as
 * first scene, then the title's menus as Enter is pressed twice.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Gateways.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartUpLoadsEverythingAndShowsTheTitle()
        {
            Play.Run(() =>
            {
                Assert.Null(Play.Field("fatalfail"));
                Assert.IsType<Title>(Play.FirstScene);
                Assert.NotNull(Global.map_normal);
                Assert.NotNull(Global.map_hard);
                Assert.NotNull(Gateway.list);
                Assert.NotNull(ContentStore.Title.whitepixel);
            });
        }

        [Fact]
        public void EnterPressesStartThenTheSaveSlotsShow()
        {
            Play.Run(() =>
            {
                Title title = Play.StartTitle();
                Play.Frame(3);
                // There is no load menu before any key; the first Enter picks player one and a
                // device and opens it, and the second Enter opens the main menu.
                Assert.Null(Play.Field(title, "loadmenu"));
                Play.Press(Keys.Enter);
                Play.Frame(2);
                Assert.Equal(PlayerIndex.One, Input.player);
                Assert.NotNull(Global.device);
                Assert.NotNull(Play.Field(title, "loadmenu"));
                Play.Press(Keys.Enter);
                Assert.NotNull(Play.Field(title, "mainmenu"));
            });
        }
    }
}
