// Stand-in for Microsoft.Xna.Framework.GamerServices, the console's sign-in and store services,
// which MonoGame does not have. Nothing here signs anybody in or sells anything: the game stays
// in trial, nobody is signed in and there is no store or system overlay.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The component the game adds to get the services; it has nothing to run here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Always trial: the game is never bought here. Only a test's own call changes it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// There is no system overlay here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// There is no store here: nothing is shown and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        /// <summary>
        /// There is no profile service here, so no profile is signed in on any controller.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
    }

    public class SignedInGamerCollection
    {
        /// <summary>
        /// Null: nobody is signed in on that controller.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }
}
