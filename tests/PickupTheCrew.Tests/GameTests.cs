using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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
        protected static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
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

    public class LevelUpTests : GameTest
    {
        [Fact]
        public void RescuingEveryoneLevelsUpWithFasterSharksUntilHardReset()
        {
            game.State = GameState.Playing;
            foreach (var member in game.CrewMemberObjects) member.Position = game.PlayerObject.Position;

            PlayStates.UpdateStatePlaying(game, Frame, new KeyboardState());

            Assert.Equal(GameState.LevelUp, game.State);
            Assert.Equal(2, game.Level);
            Assert.Equal(6 * 10 + 50 * 2, game.Score);
            Assert.Equal(4, game.SharkObjects.Count);
            Assert.Equal(Shark.StartMovementSpeed + Shark.MovementSpeedIncrement, Shark.MovementSpeed);
            Assert.All(game.CrewMemberObjects, member => Assert.Equal(CrewMemberState.AwaitingRescue, member.State));

            game.HardReset();
            Assert.Equal(Shark.StartMovementSpeed, Shark.MovementSpeed);
        }
    }

    public class SaveLoadTests : GameTest
    {
        static readonly FieldInfo InvertedControls = typeof(Player).GetField("invertedControls", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void SavedSessionIsRestoredAtNextStart()
        {
            game.State = GameState.Playing;
            game.Level = 2;
            game.HighScore = 70;
            game.CrewMemberObjects[1].Position = game.CrewMemberObjects[4].Position = game.PlayerObject.Position;
            PlayStates.UpdateStatePlaying(game, Frame, new KeyboardState());
            InvertedControls.SetValue(game.PlayerObject, true);
            game.Save(game.SaveFileName);

            using Game loaded = Start();

            Assert.Equal("Loaded session from save file", loaded.DisplayMessage);
            Assert.Equal(GameState.Playing, loaded.State);
            Assert.Equal((2, 40, 70), (loaded.Level, loaded.Score, loaded.HighScore));
            Assert.True((bool)InvertedControls.GetValue(loaded.PlayerObject));
            Assert.Equal(game.CrewMemberObjects.Select(member => (member.ID, member.Type, member.State, member.targetSprite?.ID)),
                loaded.CrewMemberObjects.Select(member => (member.ID, member.Type, member.State, member.targetSprite?.ID)));
            Assert.Equal(game.CrewMemberObjects[4].ID, loaded.LastRescuedCrewMember.ID);
        }
    }
}
