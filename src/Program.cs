namespace Xbox360Game2
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Xbox360Game2.Game1 game = new Xbox360Game2.Game1())
            {
                game.Run();
            }
        }
    }
#endif
}
