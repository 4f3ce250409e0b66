using System;

namespace PickupTheCrew
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Builds the game and runs its loop until Exit is called.
            PickupTheCrew game = new PickupTheCrew();
            game.Run();
        }
    }
}
