/*
 * Crew members wait at random spots until the player comes within one sprite width, then join a
 * chain behind the player. Each rescued member steers toward the one rescued just before it. The
 * game's LastRescuedCrewMember holds the chain's tail, so each new rescue links to that tail and
 * then becomes it. Touching any shark ends a played game or restarts the attract demo. State is
 * saved as one extra line after the base sprite line, and the stream constructor reads it back in
 * that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace PickupTheCrew
{
	public class CrewMember : Sprite
	{
		public CrewMemberColour Type;
		public Sprite targetSprite;
		public CrewMemberState State = CrewMemberState.AwaitingRescue;

		/// <summary>
		/// Replaced in the constructor by the 32-pixel width, which becomes the pickup radius.
		/// </summary>
		private int rescueDistance = 40;
		private float movementSpeed = 0.3f;
		/// <summary>
		/// Spawn clearances that Reset keeps from the player and from the nearest shark.
		/// </summary>
		private static int minPlayerSpawnDistance = 80;
		private static int minSharkSpawnDistance = 100;

		/// <summary>
		/// The texture key is the colour's enum name, so each colour needs a loaded texture of that
		/// name.
		/// </summary>
		public CrewMember(CrewMemberColour inType, Vector2 inPosition) : base(PickupTheCrew.textures[inType.ToString()], inPosition)
		{
			Type = inType;
			Size.X = Size.Y = 32;
			rescueDistance = (int)Size.X;
		}

		public override void Update(GameTime gameTime, PickupTheCrew game)
		{
			// Rescue happens once, on the first frame the two positions are closer than
			// rescueDistance.
			if (State == CrewMemberState.AwaitingRescue && Utilities.CalculateDistance(Position, game.PlayerObject.Position) < rescueDistance) {
				State = CrewMemberState.Rescued;
				game.DisplayMessage = Utilities.CamelCaseToReadable(Type.ToString()) + " Rescued";

				// The first rescue follows the player and later ones follow the previous tail,
				// forming a chain.
				if (game.LastRescuedCrewMember == null) targetSprite = game.PlayerObject;
				else targetSprite = game.LastRescuedCrewMember;

				game.LastRescuedCrewMember = this;

				if (game.State != GameState.Attract && MediaPlayer.State != MediaState.Playing) MediaPlayer.Play(game.Sounds["Pickup"]);
				// Points scale with level: on level 3 a rescue adds 30.
				game.Score += 10 * game.Level;
			}

			if (State == CrewMemberState.Rescued) {
				// Follow target object (Player or last Rescued CrewMember)
				Vector2 target = targetSprite.Position;
				
				Vector2 distanceDifference = Utilities.CalculateDistanceDifference(Position, target);
				// A target 30 right and 40 down gives 50, so Speed becomes (0.6, 0.8) times 0.3,
				// which is (0.18, 0.24); within the target's width the member stops.
				float calculatedDistance = (float)Math.Sqrt((distanceDifference.X * distanceDifference.X) + (distanceDifference.Y * distanceDifference.Y));

				if (calculatedDistance > targetSprite.Size.X) {
					Speed = new Vector2(
						distanceDifference.X / calculatedDistance * movementSpeed,
						distanceDifference.Y / calculatedDistance * movementSpeed);
				} else {
					Speed = Vector2.Zero;
				}

				//Move backwards stopping
				if (!game.PlayerObject.isMovingForwards && game.State != GameState.Attract) {
					// Attract never sets isMovingForwards, so the demo is exempt and its chain
					// keeps moving.
					Speed = Vector2.Zero;
				}
			}

			// Applies whether rescued or not, so a shark touching any member counts.
			foreach (var shark in game.SharkObjects)
			{
				if (DrawArea.Intersects(shark.DrawArea))
				{
					switch (game.State)
					{
						case GameState.Playing:
							game.GameOver();
							break;

						case GameState.Attract:
							game.SoftReset();
							break;
					}
				}
			}

			base.Update(gameTime, game);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			Color colour = Color.Silver;
			if (State == CrewMemberState.Rescued) colour = Color.Gold;
			Utilities.DrawRectangle(spriteBatch, DrawArea, colour, 2);
			base.Draw(gameTime, spriteBatch);
		}

		public override void Reset(PickupTheCrew game)
		{
			State = CrewMemberState.AwaitingRescue;
			targetSprite = null;
			base.Reset(game);

			// Respawn in random place and check it is not too close to the player or shark.
			bool tooClose;
			// Retries random points kept one width from each edge; with no sharks, sharkDistance
			// stays 999999 and only the player test applies.
			do {
				Position.X = game.randGenerator.Next((int)Size.X, (int)(game.GraphicsDevice.Viewport.Width - Size.X));
				Position.Y = game.randGenerator.Next((int)Size.Y, (int)(game.GraphicsDevice.Viewport.Height - Size.Y));

				float playerDistance = Utilities.CalculateDistance(Position, game.PlayerObject.Position);
				float sharkDistance = 999999;
				float distance;
				foreach (Shark shark in game.SharkObjects) {
					distance = Utilities.CalculateDistance(Position, shark.Position);
					if (distance < sharkDistance) sharkDistance = distance;
				}

				tooClose = playerDistance < minPlayerSpawnDistance || sharkDistance < minSharkSpawnDistance;
			} while (tooClose);

			// Refreshes DrawArea at once so collision tests before the next Update use the new
			// spot.
			UpdateDrawArea();
		}

		public override void Save(StreamWriter destination)
		{
			base.Save(destination);

			destination.Write("currentState:{0}", State.ToString());
			destination.WriteLine();
		}

		public CrewMember(StreamReader source) : base(source)
		{
			Dictionary<string, string> attributes = Utilities.DecodeSaveString(source.ReadLine());

			State = (CrewMemberState)Enum.Parse(typeof(CrewMemberState), attributes["currentState"]);
			// Save keeps no Type of its own; the texture carries the colour's name.
			Type = (CrewMemberColour)Enum.Parse(typeof(CrewMemberColour), Texture.Name);
		}
	}
}
