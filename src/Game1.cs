/*
 * Loads textures, fonts and sounds, then either restores a saved session or creates the player,
 * the sharks and one crew member per colour. Each frame, Update handles the exit, reset and save
 * keys and then dispatches on State to PlayStates; the attract demo falls through to the playing
 * update so objects move while the player steers itself. Sprites read and change the shared public
 * fields directly: State, Score, LastRescuedCrewMember and the object lists. Save writes tagged
 * text records that Load reads back in the same order, relinking the rescue chain by sprite IDs
 * once all sprites exist.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace PickupTheCrew
{
    public class PickupTheCrew : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
		/// <summary>
		/// Static so sprite constructors can look textures up by name; the crew texture keys match
		/// the CrewMemberColour names.
		/// </summary>
		public static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		SpriteFont largefont;
		SpriteFont smallfont;

		public Vector2 ScreenCentre;
		public Dictionary<string, Song> Sounds = new Dictionary<string, Song>();
		public Random randGenerator = new Random();

		public Player PlayerObject = null;
		public List<Shark> SharkObjects = new List<Shark>();
		public List<CrewMember> CrewMemberObjects = new List<CrewMember>();

		/// <summary>
		/// Tail of the rescue chain; null means the next rescued member follows the player.
		/// </summary>
		public CrewMember LastRescuedCrewMember = null;

		public GameState State = GameState.Attract;
		public string SaveFileName = "PickUpTheCrew.savegame";

		public string DisplayMessage = "";
		public int Level = 1;
		public int Score = 0;
		public int HighScore = 0;
		public bool IsNewHighScore = false;

		public static int initialSharkCount = 3;
		/// <summary>
		/// Grows by one per completed level; HardReset trims it back to initialSharkCount.
		/// </summary>
		public int SharkCount = initialSharkCount;

		public PickupTheCrew()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

			// Integer division: an 800 by 480 viewport gives (400, 240).
			ScreenCentre = new Vector2(GraphicsDevice.Viewport.Width/2, GraphicsDevice.Viewport.Height/2);

			// Load textures
			var imagesToLoad = new List<string> { "background", "player", "shark",
				"LieutenantSky", "MidshipmanVerde", "StokerOrange",
				"AbleSeamanShockingPink", "CabinboyCrimson",
				"CommanderCustard"
			};

			foreach (var image in imagesToLoad) {
				textures[image] = Content.Load<Texture2D>(image);
			}

			largefont = Content.Load<SpriteFont>("largefont");
			smallfont = Content.Load<SpriteFont>("smallfont");

			Sounds["LevelUp"] = Content.Load<Song>("LevelUp");
			Sounds["Pickup"] = Content.Load<Song>("Pickup");
			Sounds["GameOver"] = Content.Load<Song>("GameOver");

			// Runs after the textures load because sprite stream constructors look them up by
			// name.
			if (File.Exists(SaveFileName)) {
				Load(SaveFileName);
			} else {
				// Load levels
				CreateObjects();
			}

        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();

			// Check for exit.
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || keyboard.IsKeyDown(Keys.Escape))
				Exit();

			// Check for reset
			if (keyboard.IsKeyDown(Keys.R)) HardReset();

			// Check for save
			if (keyboard.IsKeyDown(Keys.S))
			{
				// Runs on every frame the key is held, rewriting the file each time.
				Save(SaveFileName);
			}

			switch (State) {
				        // Wait for choice to start game.
				case GameState.Attract:
					PlayStates.UpdateStateAttract(this, gameTime, keyboard);
					// The demo also runs the full playing update so the sprites move behind the
					// welcome text.
					goto case GameState.Playing;

				case GameState.Playing:
					PlayStates.UpdateStatePlaying(this, gameTime, keyboard);
				break;

				// Gives player chance to take a break between levels.
				case GameState.LevelUp:
					PlayStates.UpdateStateLevelUp(this, gameTime, keyboard);
				break;

				// End of the game. Wait for player to return to main menu.
				case GameState.GameOver:
					PlayStates.UpdateStateGameOver(this, gameTime, keyboard);
				break;
			}

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Background first, then sharks, crew and player, so the player is drawn over them and
            // text over everything.
            spriteBatch.Begin();
			// Draw background
			spriteBatch.Draw(textures["background"], new Rectangle(0, 0, textures["background"].Width, textures["background"].Height), Color.White);

			// Draw Sprites
			foreach (var shark in SharkObjects)
			{
				shark.Draw(gameTime, spriteBatch);
			}
			foreach (var member in CrewMemberObjects)
			{
				member.Draw(gameTime, spriteBatch);
			}
            PlayerObject.Draw(gameTime, spriteBatch);

            switch (State) {
				case GameState.Attract:
					string message = String.Format("Welcome to Pickup The Crew!\nCurrent High Score: {0}\nPress the up arrow to see if you can do better...", HighScore);
					Utilities.DrawStringCentred(spriteBatch, largefont, message, ScreenCentre, Color.White);
					break;

				case GameState.LevelUp:
					Utilities.DrawStringCentred(spriteBatch, largefont, "Press <space> to start the next level...", ScreenCentre, Color.White);
					// Falls through so the HUD stays visible under the level-up prompt.
					goto case GameState.Playing;

				case GameState.Playing:
					DrawHUD(spriteBatch, gameTime); // Draw level and game score
					break;

				case GameState.GameOver:
					string report = "Game Over! A Shark got you.\n";
					report += String.Format("You got to level {0} and scored {1} points.\n", Level, Score);
					if (IsNewHighScore)
					{
						report += "That is a new highscore!\n";
					}
					report += "Press '<space>' to return to the main menu...";
					Utilities.DrawStringCentred(spriteBatch, largefont, report, ScreenCentre, Color.White);
					break;
			}
            spriteBatch.End();

            base.Draw(gameTime);
        }

		public void DrawHUD(SpriteBatch spriteBatch, GameTime gameTime)
		{
			string score = String.Format("Level: {0} Score: {1}", Level, Score);
			spriteBatch.DrawString(largefont, score, new Vector2(10, 10), Color.White);
			// The message line sits 34 pixels above the bottom edge.
			spriteBatch.DrawString(smallfont, DisplayMessage, new Vector2(10, GraphicsDevice.Viewport.Height - 34), Color.White);
		}

		public void Save(string outFilename)
		{
			StreamWriter destination = new StreamWriter(outFilename);
			Save(destination);
			// Close flushes the buffered writer; otherwise the file could be left incomplete.
			destination.Close();
		}

		protected void Save(StreamWriter destination)
		{
			// Each record is a 'type:' header line followed by a line of pipe-separated key:value
			// pairs; subclasses append further lines of their own.
			destination.WriteLine("type:globalsettings");
			destination.Write("State:{0}|SharkCount:{1}|Level:{2}|", State.ToString(), SharkCount, Level);
			destination.WriteLine("Score:{0}|HighScore:{1}", Score, HighScore);

			foreach (var shark in SharkObjects)
			{
				shark.Save(destination);
			}
			foreach (var member in CrewMemberObjects)
			{
				member.Save(destination);
			}
			PlayerObject.Save(destination);

			// Record which sprite each crew member is following
			destination.WriteLine("type:FollowingData");
			// Written after every sprite record so Load can resolve both IDs; 'null' marks members
			// not following anything.
			foreach (var member in CrewMemberObjects)
			{
				string targetId = "null";
				if (member.targetSprite != null) targetId = member.targetSprite.ID;
				destination.WriteLine("crewMemberID:{0}|targetID:{1}", member.ID, targetId);
			}
			destination.WriteLine("FollowingDataEnd");

			// The tail's ID, or 'null' when no one has been rescued.
			string lastRescuedId = "null";
			if (LastRescuedCrewMember != null) lastRescuedId = LastRescuedCrewMember.ID;
			destination.WriteLine("type:LastRescued");
			destination.WriteLine("id:{0}", lastRescuedId);

			DisplayMessage = "Game saved successfully.";
		}

		protected void CreateObjects()
		{
			PlayerObject = new Player(Vector2.Zero);
			// The player is reset first because crew Reset measures spawn distance from its
			// position.
			PlayerObject.Reset(this);

			for (int i = 0; i < SharkCount; i++)
			{
				Shark shark = new Shark(Vector2.Zero);
				shark.Reset(this);
				SharkObjects.Add(shark);
			}

			// Sharks are placed before this loop so crew spawns can keep away from them.
			foreach (CrewMemberColour colour in Enum.GetValues(typeof(CrewMemberColour)))
			{
				CrewMember member = new CrewMember(colour, Vector2.Zero);
				member.Reset(this);
				CrewMemberObjects.Add(member);
			}

			DisplayMessage = "Started New Session";
		}

		protected void Load(string filename)
		{
			StreamReader source = new StreamReader(filename);
			Load(source);
			source.Close();
		}

		protected void Load(StreamReader source)
		{
			// Each pass reads one header line; handlers consume their own following lines, and
			// lines without a type key are skipped.
			while (!source.EndOfStream)
			{
				string line = source.ReadLine();
				Dictionary<string, string> header = Utilities.DecodeSaveString(line);
				if (!header.ContainsKey("type")) continue;

				switch (header["type"])
				{
					case "globalsettings":
						Dictionary<string, string> settings = Utilities.DecodeSaveString(source.ReadLine());
						State = (GameState)Enum.Parse(typeof(GameState), settings["State"]);
						SharkCount = int.Parse(settings["SharkCount"]);
						Level = int.Parse(settings["Level"]);
						Score = int.Parse(settings["Score"]);
						HighScore = int.Parse(settings["HighScore"]);
						break;

					case "Shark":
						// Loaded sprites are appended, and the lists are empty when LoadContent
						// calls this.
						SharkObjects.Add(new Shark(source));
						break;

					case "CrewMember":
						CrewMemberObjects.Add(new CrewMember(source));
						break;

					case "Player":
						PlayerObject = new Player(source);
						break;

					case "FollowingData":
						string followLine;
						// Reads pairs until the end marker; a target ID that matches no crew
						// member is taken to be the player.
						while ((followLine = source.ReadLine()) != "FollowingDataEnd")
						{
							Dictionary<string, string> following = Utilities.DecodeSaveString(followLine);
							if (following["targetID"] == "null") continue;

							CrewMember follower = null;
							Sprite target = null;
							for (int i = 0; i < CrewMemberObjects.Count; i++)
							{
								if (CrewMemberObjects[i].ID == following["crewMemberID"]) follower = CrewMemberObjects[i];
								if (CrewMemberObjects[i].ID == following["targetID"]) target = CrewMemberObjects[i];
							}
							if (target == null) target = PlayerObject;
							follower.targetSprite = target;
						}
						break;

					case "LastRescued":
						// A player ID leaves the tail empty; otherwise the first crew member with
						// the saved ID becomes the tail.
						string lastRescuedId = Utilities.DecodeSaveString(source.ReadLine())["id"];
						if (PlayerObject.ID == lastRescuedId)
						{
							LastRescuedCrewMember = null;
							break;
						}

						for (int i = 0; i < CrewMemberObjects.Count; i++)
						{
							if (CrewMemberObjects[i].ID == lastRescuedId)
							{
								LastRescuedCrewMember = CrewMemberObjects[i];
								break;
							}
						}
						if (LastRescuedCrewMember == null)
						{
							DisplayMessage = "A problem occurred when trying to load the last rescued crew member. The crew snake may be broken!";
						}
						break;

					default:
						// An unrecognised header stops loading with an exception.
						throw new InvalidDataException(String.Format("Unknown type found in save file: '{0}'", header["type"]));
				}
			}

			DisplayMessage = "Loaded session from save file";
		}

		/// <summary>
		/// Called by sprites on a shark collision during play; raises HighScore and flags it for
		/// the game-over screen.
		/// </summary>
		public void GameOver() {
			MediaPlayer.Play(Sounds["GameOver"]);
			State = GameState.GameOver;
			if (Score > HighScore)
			{
				HighScore = Score;
				IsNewHighScore = true;
			}
			DisplayMessage = "Someone got caught by a shark!";
		}

		public void HardReset() {
			State = GameState.Attract;
			Level = 1;
			Score = 0;
			IsNewHighScore = false;

			// The surplus sharks added by level-ups are removed from the front, leaving
			// initialSharkCount, and the level-ups' speed increments are undone.
			Shark.MovementSpeed = Shark.StartMovementSpeed;
			if (SharkCount > initialSharkCount)
			{
				SharkObjects.RemoveRange(0, SharkCount - initialSharkCount); // Remove additional Sharks
				SharkCount = initialSharkCount;
			}

			// SoftReset then repositions everything with the trimmed shark list.
			SoftReset();
		}

		public void SoftReset()
		{
			// Clearing the tail makes the next rescue attach to the player; the player resets
			// before the crew so their spawn checks use its centred position.
			LastRescuedCrewMember = null;
			PlayerObject.Reset(this);
			foreach (var shark in SharkObjects) {
				shark.Reset(this);
			}
			foreach (var member in CrewMemberObjects) {
				member.Reset(this);
			}
		}
    }

	/// <summary>
	/// Static handlers, one per game state, that Update calls each frame; each changes the game's
	/// fields directly.
	/// </summary>
	internal class PlayStates {
		// Methods to handle each state of play

		public static void UpdateStateAttract(PickupTheCrew game, GameTime gameTime, KeyboardState keyboard) {
			if (keyboard.IsKeyDown(Keys.Up)) {
				game.HardReset();
				// Set after HardReset, which leaves State at Attract.
				game.State = GameState.Playing;
			}
		}

		public static void UpdateStatePlaying(PickupTheCrew game, GameTime gameTime, KeyboardState keyboard) {
			// Update Objects
			foreach (var shark in game.SharkObjects)
			{
				shark.Update(gameTime, game);
			}
			foreach (var member in game.CrewMemberObjects)
			{
				member.Update(gameTime, game);
			}

			game.PlayerObject.Update(gameTime, game);

			// Check for level complete
			bool allRescued = true;
			// The level ends once no member is still awaiting rescue.
			foreach (var member in game.CrewMemberObjects)
			{
				if (member.State == CrewMemberState.AwaitingRescue)
				{
					allRescued = false;
					break;
				}
			}

			if (allRescued) {
				if (game.State == GameState.Playing)
				{
					MediaPlayer.Play(game.Sounds["LevelUp"]);
					game.DisplayMessage = String.Format("Level {0} complete!", game.Level);
					game.Level += 1;
					// The bonus uses the new level: finishing level 1 adds 50 * 2 = 100.
					game.Score += 50 * game.Level;
					game.SharkCount += 1;
					// The new shark is not reset here; SoftReset below positions it along with the
					// others.
					game.SharkObjects.Add(new Shark(Vector2.Zero));
					Shark.MovementSpeed += Shark.MovementSpeedIncrement;
					game.SoftReset();
					// Set after SoftReset so the next frame shows the level-up prompt.
					game.State = GameState.LevelUp;
				}
				else if (game.State == GameState.Attract) {
					// Reset crew members so snake continues moving
					game.SoftReset();
				}
			}
		}

		public static void UpdateStateLevelUp(PickupTheCrew game, GameTime gameTime, KeyboardState keyboard) {
			if (keyboard.IsKeyDown(Keys.Space)) {
				game.State = GameState.Playing;
			}
		}
		public static void UpdateStateGameOver(PickupTheCrew game, GameTime gameTime, KeyboardState keyboard) {
			if (keyboard.IsKeyDown(Keys.Space)) {
				game.HardReset();
				game.State = GameState.Attract;
			}
		}
	}
}
