/*
 * Tests drive a real game through its per-state update functions and the boat's own update,
 * checking the title screen, play, level-up and saving and loading. Each test gets its own
 * temporary working folder and a game that has already run one frame. The tests run one at a time
 * because they change the process-wide current folder, MonoGame's static key list and the sharks'
 * static speed. Key presses either go straight into the update functions as a KeyboardState or are
 * injected through Holding for code that reads the keyboard itself.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Zero total time and a fixed 16 ms step, so every update the tests run moves things by
        /// the same amount.
        /// </summary>
        protected static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
        protected Game game;

        protected GameTest()
        {
            // A new folder per test keeps a save file written by one test from being loaded by the
            // next, since the game reads it from the current folder.
            string folder = Path.Combine(Path.GetTempPath(), "PickupTheCrewTest-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            game = Start();
        }

        protected Game Start()
        {
            Game started = new Game();
            // The first frame is where the game starts a new session or loads the save file, as
            // the load tests show, so a game is not ready until this has run.
            started.RunOneFrame();
            return started;
        }

        /// <summary>
        /// Holds a key as MonoGame's own platform does: in the list that Keyboard.GetState reads.
        /// </summary>
        protected static void Holding(Keys key, Action action)
        {
            // The private static list is read by reflection. Clearing it in the finally block
            // releases the key even if the action throws, though it drops every held key, not only
            // this one.
            var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            try { action(); }
            finally { keys.Clear(); }
        }

        /// <summary>
        /// Puts the crew members under the boat while playing, so one update rescues them in list
        /// order.
        /// </summary>
        protected void RescueUnderBoat(params CrewMember[] members)
        {
            // The state is set directly so the rescue works even from the title screen. An empty
            // KeyboardState in the update below keeps the boat from moving off the members.
            game.State = GameState.Playing;
            foreach (var member in members) member.Position = game.PlayerObject.Position;
            PlayStates.UpdateStatePlaying(game, Frame, new KeyboardState());
        }

        protected void RescueEveryone() => RescueUnderBoat(game.CrewMemberObjects.ToArray());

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
            // The sorted types equal the enum's values only if exactly one crew member exists for
            // each colour.
            Assert.Equal(Enum.GetValues<CrewMemberColour>(), game.CrewMemberObjects.Select(member => member.Type).OrderBy(type => type));
            Assert.Equal("Started New Session", game.DisplayMessage);
        }

        [Fact]
        public void UpOnTitleStartsFreshGame()
        {
            // Non-starting values, so the assertion proves Up resets both level and score.
            game.Level = 3;
            game.Score = 90;

            PlayStates.UpdateStateAttract(game, Frame, new KeyboardState(Keys.Up));

            Assert.Equal((GameState.Playing, 1, 0), (game.State, game.Level, game.Score));
        }

        [Fact]
        public void RResetsToTitleWithStartingSharks()
        {
            // Each full rescue adds a shark, taking 3 to 4 and then 5, so R has something to
            // reset.
            RescueEveryone();
            RescueEveryone();
            Assert.Equal(5, game.SharkObjects.Count);

            // R is read from the keyboard during a full frame, not passed to an update function,
            // so it has to be held.
            Holding(Keys.R, game.RunOneFrame);

            Assert.Equal((GameState.Attract, 1, 0), (game.State, game.Level, game.Score));
            Assert.Equal((3, 3), (game.SharkObjects.Count, game.SharkCount));
        }
    }

    public class PlayTests : GameTest
    {
        [Fact]
        public void UpMovesBoatAlongItsFacingAndLeftOrRightTurnsIt()
        {
            PlayStates.UpdateStateAttract(game, Frame, new KeyboardState(Keys.Up));
            Player boat = game.PlayerObject;
            Vector2 start = boat.Position;
            Action frame = () => boat.Update(Frame, game);

            // The boat starts facing up, so Up lowers Y and leaves X alone. One Left then points
            // it left, and two Rights from there point it right.
            Holding(Keys.Up, frame);
            Assert.Equal(start.X, boat.Position.X);
            Assert.True(boat.Position.Y < start.Y);

            Holding(Keys.Left, frame);
            start = boat.Position;
            Holding(Keys.Up, frame);
            Assert.True(boat.Position.X < start.X);

            Holding(Keys.Right, frame);
            Holding(Keys.Right, frame);
            start = boat.Position;
            Holding(Keys.Up, frame);
            Assert.True(boat.Position.X > start.X);
        }

        [Fact]
        public void TouchingCrewMemberRescuesItToTheEndOfTheChain()
        {
            game.Level = 3;
            CrewMember first = game.CrewMemberObjects[2], second = game.CrewMemberObjects[5];

            RescueUnderBoat(first, second);

            Assert.Equal(CrewMemberState.Rescued, first.State);
            Assert.Same(game.PlayerObject, first.targetSprite);
            Assert.Same(first, second.targetSprite);
            Assert.Same(second, game.LastRescuedCrewMember);
            // Trim is needed because the message may carry padding around the name.
            Assert.Equal("Commander Custard Rescued", game.DisplayMessage.Trim());
            // Each rescue scores 10 times the level: 2 rescues at level 3 give 60.
            Assert.Equal(2 * 10 * 3, game.Score);
            Assert.Equal(4, game.CrewMemberObjects.Count(member => member.State == CrewMemberState.AwaitingRescue));
        }

        [Fact]
        public void SharkTouchingBoatOrCrewEndsGameKeepingHighScore()
        {
            game.State = GameState.Playing;
            game.HighScore = 20;
            game.Score = 30;
            game.SharkObjects[0].Position = game.PlayerObject.Position;
            PlayStates.UpdateStatePlaying(game, Frame, new KeyboardState());

            // Ending with 30 over a high score of 20 raises the high score and flags it as new.
            Assert.Equal((GameState.GameOver, 30, true), (game.State, game.HighScore, game.IsNewHighScore));

            // Space on game over goes back to the title, zeroing the score but keeping the high
            // score.
            PlayStates.UpdateStateGameOver(game, Frame, new KeyboardState(Keys.Space));
            Assert.Equal((GameState.Attract, 0, 30), (game.State, game.Score, game.HighScore));

            game.State = GameState.Playing;
            game.Score = 10;
            game.SharkObjects[0].Position = game.CrewMemberObjects[0].Position;
            PlayStates.UpdateStatePlaying(game, Frame, new KeyboardState());

            // A score of 10 under the kept 30 ends the game without a new high score.
            Assert.Equal((GameState.GameOver, 30, false), (game.State, game.HighScore, game.IsNewHighScore));
        }
    }

    public class LevelUpTests : GameTest
    {
        [Fact]
        public void RescuingEveryoneLevelsUpWithFasterSharksUntilHardReset()
        {
            RescueEveryone();

            Assert.Equal(GameState.LevelUp, game.State);
            Assert.Equal(2, game.Level);
            // Six rescues at level 1 give 60, plus a bonus of 50 times the new level 2, which is
            // 160.
            Assert.Equal(6 * 10 + 50 * 2, game.Score);
            Assert.Equal(4, game.SharkObjects.Count);
            // The shark speed is static and outlives the game, so the HardReset below is what
            // brings it back for later tests.
            Assert.Equal(Shark.StartMovementSpeed + Shark.MovementSpeedIncrement, Shark.MovementSpeed);
            Assert.All(game.CrewMemberObjects, member => Assert.Equal(CrewMemberState.AwaitingRescue, member.State));

            game.HardReset();
            Assert.Equal(Shark.StartMovementSpeed, Shark.MovementSpeed);
        }

        [Fact]
        public void SpaceStartsTheNextLevel()
        {
            RescueEveryone();

            PlayStates.UpdateStateLevelUp(game, Frame, new KeyboardState());
            Assert.Equal(GameState.LevelUp, game.State);

            PlayStates.UpdateStateLevelUp(game, Frame, new KeyboardState(Keys.Space));
            Assert.Equal((GameState.Playing, 2), (game.State, game.Level));
        }
    }

    public class SaveLoadTests : GameTest
    {
        /// <summary>
        /// The private field is read and written by reflection to check that the inverted-controls
        /// flag survives a save.
        /// </summary>
        static readonly FieldInfo InvertedControls = typeof(Player).GetField("invertedControls", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void SavedSessionIsRestoredAtNextStart()
        {
            game.Level = 2;
            game.HighScore = 70;
            // Two rescues at level 2 score 2 × 10 × 2 = 40, the score checked after loading.
            RescueUnderBoat(game.CrewMemberObjects[1], game.CrewMemberObjects[4]);
            InvertedControls.SetValue(game.PlayerObject, true);
            game.State = GameState.LevelUp;
            // The file goes into this test's folder, where the second game started below finds and
            // loads it in its first frame.
            game.Save(game.SaveFileName);

            using Game loaded = Start();

            Assert.Equal("Loaded session from save file", loaded.DisplayMessage);
            Assert.Equal(GameState.LevelUp, loaded.State);
            Assert.Equal((2, 40, 70), (loaded.Level, loaded.Score, loaded.HighScore));
            Assert.True((bool)InvertedControls.GetValue(loaded.PlayerObject));
            // Targets are compared by ID, because the loaded game builds new objects.
            Assert.Equal(game.CrewMemberObjects.Select(member => (member.ID, member.Type, member.State, member.targetSprite?.ID, member.DrawArea)),
                loaded.CrewMemberObjects.Select(member => (member.ID, member.Type, member.State, member.targetSprite?.ID, member.DrawArea)));
            Assert.Equal(game.CrewMemberObjects[4].ID, loaded.LastRescuedCrewMember.ID);
        }

        [Fact]
        public void SaveStringSkipsStarredEntriesAndRejectsEntriesThatAreNotOnePair()
        {
            // Entries split on '|' and keys from values on ':'. An entry starting with '*' is
            // skipped.
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, Utilities.DecodeSaveString("a:1|*note|b:2"));
            // An entry with three parts is rejected rather than partly read.
            Assert.Throws<FormatException>(() => Utilities.DecodeSaveString("a:1|b:2:3"));
        }

        [Fact]
        public void StartWithUnknownTypeInSaveFileThrows()
        {
            // The game is built directly rather than through Start, so the failing first frame
            // runs inside Assert.Throws.
            File.WriteAllText(game.SaveFileName, "type:Mystery\n");
            using Game broken = new Game();
            Assert.Throws<InvalidDataException>(broken.RunOneFrame);
        }
    }
}
