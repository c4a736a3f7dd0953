// Stand-in for Microsoft.Xna.Framework.GamerServices, the console's sign-in, Guide and
// marketplace services, which do not exist on this platform. It signs in one local profile for
// player one, named after the operating-system user, not signed in to LIVE and not a guest; the
// Guide is never on screen; the marketplace is not reachable, so the game stays a trial and
// nothing can be bought.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ValtaRa.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The component that keeps the services running; the stand-in has nothing to update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// No Guide overlay is ever drawn.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// The game is never bought here, so it stays a trial; only a test sets this.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// Signs in the local profile for player one, unless it already is signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count > 0)
            {
                return;
            }
            SignedInGamer gamer = new SignedInGamer(Environment.UserName, PlayerIndex.One);
            Gamer.SignedInGamers.Add(gamer);
            SignedInGamer.OnSignedIn(gamer);
        }

        /// <summary>
        /// There is no marketplace to show; nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        /// <summary>
        /// The profiles signed in on this machine, in the order they signed in.
        /// </summary>
        public static List<SignedInGamer> SignedInGamers { get; } = new List<SignedInGamer>();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// A local profile: never a guest and never on LIVE.
        /// </summary>
        public bool IsGuest
        {
            get { return false; }
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        internal static void OnSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
        }

        internal static void OnSignedOut(SignedInGamer gamer)
        {
            Gamer.SignedInGamers.Remove(gamer);
            if (SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }
}
