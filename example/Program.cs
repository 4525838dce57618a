// The example plays the game's part: it runs the Unity stand-in's frame loop, signs in as the
// command line says, stays signed in for the given seconds and signs out.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CaldaNix;
using Talvovik;
using UnityEngine;

class Program
{
    static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "";
        // SECONDS follows the mode's own arguments.
        int stay = mode == "guest" ? 1 : mode == "hangame" ? 3 : 2;
        if (Array.IndexOf(new[] { "guest", "test", "facebook", "hangame" }, mode) < 0 || args.Length < stay)
        {
            Console.WriteLine("usage: guest | test UUID | facebook TOKEN | hangame TOKEN GAMEINFOSTRING, then SECONDS to stay");
            return 2;
        }

        OrangeImpl orange = new OrangeImpl();
        orange.Init(1001, "example-game", "1.0.0", MarketType.None, ServiceZone.Real, Platform.Standalone);
        ILaunching launching = orange.GetComponent<ILaunching>();
        OrangeResult result = Wait(launching.LoadLaunchingInfo);
        // As a game does, ask for the launching state only once the launching info has loaded.
        if (!result.IsSuccess())
        {
            Console.WriteLine("launching: {0}, {1}", result.Code, result.Message);
            return 1;
        }
        OrangeResult state = launching.GetLaunchingState();
        Console.WriteLine("launching: {0}, state {1} {2}", result.Code, state.Code, state.Message);

        IAuth auth = orange.GetComponent<IAuth>();
        if (mode == "guest")
            result = Wait(callback => auth.Login(LoginType.GUEST, null, callback));
        else if (mode == "test")
            result = Wait(callback => auth.TestLogin(args[1], callback));
        else if (mode == "facebook")
            result = Wait(callback => auth.Login(LoginType.FACEBOOK, new Dictionary<string, string> { { "accessToken", args[1] } }, callback));
        else
            result = Wait(callback => auth.LoginWithAccessToken(LoginType.HANGAME,
                new Dictionary<string, string> { { "accessToken", args[1] }, { "gameInfoString", args[2] } }, callback));
        Console.WriteLine("login: {0}, IsLoggedIn {1}, LoggedInType {2}, MemberNo {3}, Nickname {4}",
            result.Code, orange.IsLoggedIn, orange.LoggedInType, orange.MemberNo, orange.GetComponent<IPlayer>().Nickname);
        Console.WriteLine("Ticket {0}, GameInfoString {1}", orange.Ticket, orange.GameInfoString);

        Stopwatch signedIn = Stopwatch.StartNew();
        int seconds = args.Length > stay ? int.Parse(args[stay]) : 0;
        while (signedIn.Elapsed.TotalSeconds < seconds)
            Frame();

        result = Wait(auth.Logout);
        Console.WriteLine("logout: {0}, IsLoggedIn {1}, GameInfoString {2}", result.Code, orange.IsLoggedIn, orange.GameInfoString);
        return result.IsSuccess() ? 0 : 1;
    }

    /// <summary>
    /// Runs the frame loop until the callback fires, or 30 seconds pass.
    /// </summary>
    static OrangeResult Wait(Action<OrangeDelegate> call)
    {
        OrangeResult result = null;
        call(r => result = r);
        Stopwatch waited = Stopwatch.StartNew();
        while (result == null && waited.Elapsed.TotalSeconds < 30)
            Frame();
        return result ?? new OrangeResult(-1, "no answer");
    }

    static void Frame()
    {
        Engine.RunFrame();
        Thread.Sleep(16);
    }
}
