using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace PickupTheCrew
{
    class Utilities
    {
        private static Random rand = new Random();
        private static char[] idCharPool = "abcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();

        /// <summary>
        /// Builds a 16-character id from 36 possible characters. Ids are not checked for
        /// uniqueness.
        /// </summary>
        public static string GetRandomId()
        {
            string result = "";
            for (int i = 0; i < 16; i++)
            {
                result += idCharPool[rand.Next(idCharPool.Length)];
            }
            return result;
        }

        /// <summary>
        /// Returns a string key-value dictionary from a supplied .save file string.
        /// Taking the form of the following: 
        /// type|position|id|....
        /// *ignored|entry
        /// entry:key-pair
        /// 
        /// All entries will throw an exception if the save string isn't of valid form.
        /// </summary>
        /// <param name="saveString"></param>
        /// <returns></returns>
        public static Dictionary<String,String> DecodeSaveString(string saveString)
        {
            Dictionary<String, String> results = new Dictionary<string, string>(); //Result dictionary
           
            // Example: "movementSpeed:0.04|detectionDistance:175" yields two entries.
            string[] entries = saveString.Split('|');
            foreach(string entry in entries)
            {
                // An empty entry, as from "a:b||c:d" or a trailing '|', throws
                // IndexOutOfRangeException here rather than FormatException.
                if(entry[0]=='*') continue; //This data is commented out. We don't care.
                // A value containing ':' splits into more than two parts and is rejected.
                string[] pair = entry.Split(':');
                if(pair.Length!=2) throw new FormatException(String.Format("Invalid save file entry '{0}'. entry length: {1}.",entry,pair.Length));
                // A repeated key throws ArgumentException from Dictionary.Add.
                results.Add(pair[0],pair[1]);
            }
            //And after all that... return our shiny new dictionary.
            return results;
        }

        /// <summary>
        /// Puts a space before every capital, the first one included. "LieutenantSky" becomes "
        /// Lieutenant Sky".
        /// </summary>
        public static string CamelCaseToReadable(string inString)
        {
            for(int i = 0; i < inString.Length; i++)
            { if(char.IsUpper(inString[i]))
                {
                    inString = inString.Insert(i," ");
                    // With the loop's own step, moves past the inserted space and the capital so
                    // the same letter is not matched again.
                    i += 1;
                }
            }
            return inString;
        }

        public static float CalculateDistance(Vector2 from, Vector2 to)
        {
            Vector2 diff = Vector2.Subtract(to, from);
            return (float)(Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y));
        }

        /// <summary>
        /// Points from 'from' towards 'to'. Shark.Update relies on this to head at the player.
        /// </summary>
        public static Vector2 CalculateDistanceDifference(Vector2 from, Vector2 to)
        {
            return new Vector2(to.X - from.X, to.Y - from.Y);        
        }

        public static void DrawStringCentred(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color textColour)
        {
            // Get the text's size.
            Vector2 sz = font.MeasureString(text);
            
            // Move the position so that the text is centred.
            position.X = position.X - sz.X/2;
            position.Y = position.Y - sz.Y/2;

            // Draw the text
            spriteBatch.DrawString(font, text, position, textColour);
        }

        private static Texture2D _pointTexture;

        /// <summary>
        /// Lines are drawn inward and down from the rectangle's edges. The right and bottom ones
        /// are lengthened by lineWidth so the corners close.
        /// </summary>
        public static void DrawRectangle(SpriteBatch spriteBatch,Rectangle rectangle, Color color, int lineWidth)
        {
            // A 1x1 white texture is created once and tinted per call. It stays bound to the first
            // SpriteBatch's GraphicsDevice.
            if (_pointTexture == null)
            {
                _pointTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                _pointTexture.SetData(new[] { Color.White });
            }
            spriteBatch.Draw(_pointTexture, new Rectangle(rectangle.X, rectangle.Y, lineWidth, rectangle.Height+lineWidth), color);
            spriteBatch.Draw(_pointTexture, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width + lineWidth, lineWidth), color);
            spriteBatch.Draw(_pointTexture, new Rectangle(rectangle.X+rectangle.Width, rectangle.Y, lineWidth, rectangle.Height+lineWidth), color);
            spriteBatch.Draw(_pointTexture, new Rectangle(rectangle.X, rectangle.Y+rectangle.Height, rectangle.Width+lineWidth, lineWidth), color);
        }

    }
}
