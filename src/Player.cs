/*
 * Moves the player: in play, Up drives it along its facing angle while Left and Right turn it, and
 * in the attract demo it steers itself toward the nearest waiting crew member. Touching a shark
 * ends the game or restarts the demo. Draw rotates the texture about TextureOrigin, and the extra
 * fields are saved as one line after the base sprite line.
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
    public class Player : Sprite
    {
        KeyboardState currentKeyboardState;
		float facingAngle = 0;
		float turningSpeed = 0.00628318540f; // Measured in Radians. Equalts 1 rotation in 1 Second. 
		float movementSpeed = 0.2f;
		Vector2 offset = Vector2.Zero;

		public bool isMovingForwards = false;
		private bool invertedControls = false;

		/// <summary>
		/// The origin (16, 21) is the centre of the 32 by 42 box and serves as the rotation pivot.
		/// </summary>
		public Player(Vector2 inPosition) : base (PickupTheCrew.textures["player"], new Vector2(16, 21), inPosition)
        {
			Size = new Vector2(32, 42);
			offset.X = Size.X/2;
			offset.Y = Size.Y * 2/3;

			if (invertedControls) {
				turningSpeed = -turningSpeed;
			}
        }

		public override void Update(GameTime gameTime, PickupTheCrew game)
        {
            currentKeyboardState = Keyboard.GetState();
            float milliseconds = gameTime.ElapsedGameTime.Milliseconds;

			switch (game.State) {
				case GameState.Playing:
					if (currentKeyboardState.IsKeyDown(Keys.Up)) {
						isMovingForwards = true;
						// Adding pi points angle 0 up the screen: Speed is (0, -0.2); at pi/2 it
						// becomes (-0.2, 0), so Left, which raises the angle, turns toward the
						// left.
						Speed.X = (float)(movementSpeed * Math.Sin(facingAngle + Math.PI));
						Speed.Y = (float)(movementSpeed * Math.Cos(facingAngle + Math.PI));
					} else {
						isMovingForwards = false;
						Speed.X = 0;
						Speed.Y = 0;
					}

					if (currentKeyboardState.IsKeyDown(Keys.Left)) {
						// Holding Left for a 16 ms frame adds about 0.1 radians.
						facingAngle += milliseconds * turningSpeed;
					}

					if (currentKeyboardState.IsKeyDown(Keys.Right)) {
						facingAngle -= milliseconds * turningSpeed;
					}

				break;

				case GameState.Attract:
					CrewMember target = null;
					// Finds the nearest member still awaiting rescue; if there is none, the first
					// member is used.
					float closest = 999999;
					foreach (CrewMember member in game.CrewMemberObjects)
					{
						if (member.State != CrewMemberState.AwaitingRescue) continue;
						float distance = Utilities.CalculateDistance(Position, member.Position);
						if (distance < closest)
						{
							target = member;
							closest = distance;
						}
					}
					if (target == null) target = game.CrewMemberObjects[0]; // No crewmembers need rescuing.

					Vector2 distanceDifference = Utilities.CalculateDistanceDifference(Position, target.Position);
					Speed.X = distanceDifference.X / closest * movementSpeed;
					Speed.Y = distanceDifference.Y / closest * movementSpeed;
					// Inverts the movement formula: a target straight above gives atan2 = -pi/2,
					// so the angle is pi/2 + 3pi/2 = 2pi, which is the same as 0.
					facingAngle = (float)-Math.Atan2(distanceDifference.Y, distanceDifference.X) + (float)(3d*Math.PI/2);
				break;
			}

			foreach (var shark in game.SharkObjects) {
				if (DrawArea.Intersects(shark.DrawArea)) {
					switch (game.State) {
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
			Rectangle collisionArea = DrawArea;
			// The texture is drawn about its origin, so shifting the rectangle by the origin lines
			// the unrotated image up with DrawArea.
			collisionArea.Offset((int)TextureOrigin.X, (int)TextureOrigin.Y);
			Utilities.DrawRectangle(spriteBatch, DrawArea, Color.Blue, 2);
			Utilities.DrawRectangle(spriteBatch, collisionArea, Color.LightBlue, 2);
            // The negated angle matches the movement maths, so the image faces where Up moves it.
            spriteBatch.Draw(Texture, collisionArea, null, Colour, -facingAngle, TextureOrigin, SpriteEffects.None, 0);
        }

		public override void Reset(PickupTheCrew game)
		{
			facingAngle = 0;

			base.Reset(game);

			// Placed at the viewport centre rather than at StartPosition.
			Position.X = game.GraphicsDevice.Viewport.Width / 2;
			Position.Y = game.GraphicsDevice.Viewport.Height / 2;

			UpdateDrawArea();
		}

		public override void Save(StreamWriter destination)
		{
			base.Save(destination);

			// invertedControls is written as True or False, which the stream constructor compares
			// against.
			destination.Write("facingAngle:{0}|turningSpeed:{1}|", facingAngle, turningSpeed);
			destination.Write("movementSpeed:{0}|invertedControls:{1}", movementSpeed, invertedControls);
			destination.WriteLine();
		}

		public Player(StreamReader source) : base(source)
		{
			Dictionary<string, string> attributes = Utilities.DecodeSaveString(source.ReadLine());

			facingAngle = float.Parse(attributes["facingAngle"]);
			turningSpeed = float.Parse(attributes["turningSpeed"]);
			movementSpeed = float.Parse(attributes["movementSpeed"]);
			if (attributes["invertedControls"] == "True") invertedControls = true;
			else invertedControls = false;
		}
    }
}
