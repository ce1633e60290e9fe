// Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox sign-in and store service, which
// MonoGame does not have. One local profile is signed in on PlayerIndex.One, as on a PC. The store
// answers unpaid: the game stays in trial mode, and only a test's own call may turn that off.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible { get { return false; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers.SignIn();
        }

        public static void ShowMarketplace(PlayerIndex player) { }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }
    }

    /// <summary>An asynchronous call that finished when it began, with what it gave.</summary>
    class CompletedResult : IAsyncResult
    {
        public CompletedResult(object state) { AsyncState = state; }
        public object Value;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get { return PlayerIndex.One; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamerCollection() { SignIn(); }

        internal void SignIn()
        {
            if (Count == 0)
                Add(new SignedInGamer());
        }
    }
}
