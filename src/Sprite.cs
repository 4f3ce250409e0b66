/*
 * Holds the state every object shares: texture, position, speed, size and the DrawArea rectangle
 * used for drawing and collisions. Subclasses override Update, Reset and Save and call the base
 * versions. Save writes a type header and one attribute line, which the stream constructor reads
 * back; subclasses append their own line after it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace PickupTheCrew
{
    /*
     * This class represents a basic entity or object within the game.
     * All Sprites have the ability to have their position our size modified,
     * are kept within the bounds of the game area, and can be rendered.
	 */
    /// <summary>
    /// Base for every on-screen entity; Update clamps position so the whole Size rectangle
    /// stays inside the viewport.
    /// </summary>
    public class Sprite
    {
		public Texture2D Texture;
		public Vector2 TextureOrigin;

		/// <summary>
		/// A random ID per sprite; save files use it to relink the crew chain, and the stream
		/// constructor replaces it with the saved ID.
		/// </summary>
		public string ID = Utilities.GetRandomId();
		public Vector2 StartPosition = Vector2.Zero;
		public Vector2 Position = Vector2.Zero;
		public Vector2 Speed = Vector2.Zero;
		public Vector2 Size = Vector2.Zero;
		public Color Colour = Color.White;
		/// <summary>
		/// Matches Position and Size only after UpdateDrawArea runs, so code that moves a sprite
		/// must call it before collision checks.
		/// </summary>
		public Rectangle DrawArea = new Rectangle();

        public Sprite(Texture2D inTexture, Vector2 inTextureOrigin, Vector2 inPosition)
        {
			Position = inPosition;
			// Reset returns the sprite to this point.
			StartPosition = Position;
            Texture = inTexture;
			Size.X = inTexture.Width;
			Size.Y = inTexture.Height;
			TextureOrigin = inTextureOrigin;
         }

        public Sprite(Texture2D inTexture, Vector2 inPosition) : this(inTexture, Vector2.Zero, inPosition) {
        }

		public virtual void Update(GameTime gameTime, PickupTheCrew game)
        {
            // Speed is in pixels per millisecond: 0.2 over 16 ms moves 3.2 pixels.
            Position.X += gameTime.ElapsedGameTime.Milliseconds * Speed.X;
			Position.Y += gameTime.ElapsedGameTime.Milliseconds * Speed.Y;

			if (Position.X < 0) Position.X = 0;
			if (Position.Y < 0) Position.Y = 0;
			// Position is the top-left corner, so an 800-wide viewport and a 32-wide sprite cap X
			// at 768.
			if (Position.X > game.GraphicsDevice.Viewport.Width - Size.X) Position.X = game.GraphicsDevice.Viewport.Width - Size.X;
			if (Position.Y > game.GraphicsDevice.Viewport.Height - Size.Y) Position.Y = game.GraphicsDevice.Viewport.Height - Size.Y;

			UpdateDrawArea();
        }

		public void UpdateDrawArea() {
			// The casts drop fractions, so 12.9 becomes 12.
			DrawArea.X = (int)Position.X;
			DrawArea.Y = (int)Position.Y;
			DrawArea.Width = (int)Size.X;
			DrawArea.Height = (int)Size.Y;
		}

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Texture, DrawArea, Colour);
        }

		public virtual void Reset(PickupTheCrew game) {
			Position = StartPosition;
			Speed = Vector2.Zero;
		}

		public virtual void Save(StreamWriter destination) {
			// The header is the class name, which Load's switch matches to choose a constructor.
			destination.WriteLine("type:{0}", GetType().Name);
			destination.Write("id:{0}|", ID);
			destination.Write("x:{0}|y:{1}|", Position.X, Position.Y);
			destination.Write("startx:{0}|starty:{1}|", StartPosition.X, StartPosition.Y);
			destination.Write("speedx:{0}|speedy:{1}|", Speed.X, Speed.Y);
			destination.Write("sizex:{0}|sizey:{1}|", Size.X, Size.Y);
			destination.Write("textureOriginX:{0}|textureOriginY:{1}|", TextureOrigin.X, TextureOrigin.Y);
			// The stream constructor looks this name up in the textures dictionary, so it must
			// equal the load key.
			destination.Write("textureName:{0}", Texture.Name);
			destination.WriteLine();
		}

		/// <summary>
		/// Reads one line only: the attribute line after the header that Load has already consumed.
		/// </summary>
		public Sprite(StreamReader source) {
			Dictionary<string, string> attributes = Utilities.DecodeSaveString(source.ReadLine());
			ID = attributes["id"];

			var textureName = attributes["textureName"];
			System.Diagnostics.Debug.WriteLine("textureName: " + textureName);
			foreach (var name in PickupTheCrew.textures.Keys)
			{
				System.Diagnostics.Debug.WriteLine("texture name: " + name);
			}
			Texture = PickupTheCrew.textures[textureName];
			TextureOrigin = new Vector2(float.Parse(attributes["textureOriginX"]), float.Parse(attributes["textureOriginY"]));
			Position = new Vector2(float.Parse(attributes["x"]), float.Parse(attributes["y"]));
			StartPosition = new Vector2(float.Parse(attributes["startx"]), float.Parse(attributes["starty"]));
			Size = new Vector2(float.Parse(attributes["sizex"]), float.Parse(attributes["sizey"]));
			Speed = new Vector2(float.Parse(attributes["speedx"]), float.Parse(attributes["speedy"]));
			UpdateDrawArea();
		}
    }
}
