/*
 * Enemy sprite that chases the player boat once it comes within detection range. Each update sets
 * its velocity towards the player at the shared MovementSpeed, then lets Sprite's Update apply it.
 * Reset places it at random inside the viewport, at least detectionDistance from the player. Save
 * writes Sprite's data and then one line of speed and range, which the StreamReader constructor
 * reads back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PickupTheCrew
{
    public class Shark : Sprite
    {
        /// <summary>
        /// Shared by every shark: HardReset and loading a saved shark both overwrite it for all of
        /// them, and MovementSpeedIncrement is added to it between levels.
        /// </summary>
        public static float StartMovementSpeed = 0.04f;
        public static float MovementSpeed = StartMovementSpeed;
        public static float MovementSpeedIncrement = 0.03f;
        /// <summary>
        /// Chase radius in pixels, and also the minimum distance from the player at which Reset may
        /// place the shark.
        /// </summary>
        private float detectionDistance = 175.0f;

        public Shark(Vector2 inPosition) : base (PickupTheCrew.textures["shark"],inPosition) 
        {
            // Reset uses Size as the margin that keeps spawn points inside the viewport edges.
            Size.X = Size.Y = 32.0f;
        }

        public override void Update(GameTime gameTime, PickupTheCrew game)
        {
            Vector2 playerPosition = game.PlayerObject.Position;
            Vector2 distanceVector = Utilities.CalculateDistanceDifference (this.Position,playerPosition);
            double distance = Math.Sqrt(distanceVector.X*distanceVector.X + distanceVector.Y*distanceVector.Y);
            // The lower bound of 2 keeps the division below away from a near-zero distance.
            if(distance < this.detectionDistance && distance > 2.0f)
            {
                // Unit direction scaled by MovementSpeed: the player 3 px right and 4 px down
                // gives distance 5 and Speed (0.6, 0.8) × 0.04 = (0.024, 0.032).
                this.Speed = new Vector2((float)((distanceVector.X/distance)*MovementSpeed), (float)((distanceVector.Y/distance)*MovementSpeed));
            }
            else
            {
                this.Speed = Vector2.Zero;
            }
            base.Update(gameTime,game);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Utilities.DrawRectangle (spriteBatch,DrawArea,Color.DarkGray,2);
            // Square of side twice detectionDistance (350 px by default) centred on Position,
            // bounding the chase radius.
            Rectangle detectionRect = new Rectangle ();
            detectionRect.X = (int)(Position.X - detectionDistance);
            detectionRect.Y = (int)(Position.Y - detectionDistance);
            detectionRect.Width = detectionRect.Height = (int)(detectionDistance * 2.0f);
            Utilities.DrawRectangle (spriteBatch, detectionRect, Color.SlateGray, 2);
            base.Draw(gameTime, spriteBatch);
        }


        public override void Reset(PickupTheCrew  game)
        {
            base.Reset(game);
            //Random our position. Make sure the shark's position is "open water"; not too close to the boat's spawn point.
            do
            {
                this.Position.X = game.randGenerator.Next((int)Size.X, (int)(game.GraphicsDevice.Viewport.Width-Size.X));
                this.Position.Y = game.randGenerator.Next((int)Size.Y, (int)(game.GraphicsDevice.Viewport.Height-Size.Y));                
            } while(Utilities.CalculateDistance(this.Position,game.PlayerObject.Position) < this.detectionDistance);
            // Position was written directly, so DrawArea must be recomputed to match it.
            this.UpdateDrawArea ();
        }
            

        public override void Save (StreamWriter destination)
        {
            base.Save(destination);
            // DecodeSaveString splits this on '|' and ':' to get the keys read in the StreamReader
            // constructor.
            destination.WriteLine ("movementSpeed:{0}|detectionDistance:{1}",Shark.MovementSpeed,detectionDistance);
        }

        public Shark(StreamReader source)
            :base(source)
        {
            // Reads the line straight after the ones base(source) consumed, so the order must
            // match Save.
            Dictionary<string, string> entries = Utilities.DecodeSaveString(source.ReadLine());
            Shark.MovementSpeed = float.Parse (entries["movementSpeed"]);
            detectionDistance = float.Parse (entries["detectionDistance"]);
        }

    }
}
