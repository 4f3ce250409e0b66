using System;
using System.IO;
using System.Linq;
using Xunit;
using Game = PickupTheCrew.PickupTheCrew;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PickupTheCrew.Tests
{
    /// <summary>
    /// Each test starts a real game, one frame in, in a fresh working folder (where the save file
    /// lives), and disposes it after.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected Game game;

        protected GameTest()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PickupTheCrewTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            game = Start();
        }

        protected Game Start()
        {
            Game started = new Game();
            started.RunOneFrame();
            return started;
        }

        public void Dispose()
        {
            game.Dispose();
        }
    }

    public class StartTests : GameTest
    {
        [Fact]
        public void StartWithoutSaveFileShowsTitleWithNewSession()
        {
            Assert.Equal(GameState.Attract, game.State);
            Assert.NotNull(game.PlayerObject);
            Assert.Equal(3, game.SharkObjects.Count);
            Assert.Equal(Enum.GetValues<CrewMemberColour>(), game.CrewMemberObjects.Select(member => member.Type).OrderBy(type => type));
            Assert.Equal("Started New Session", game.DisplayMessage);
        }
    }
}
