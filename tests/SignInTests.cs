/*
 * Drives the SDK end to end against one StandInServer, started once for the whole class, and sets
 * CALDANIX_SERVER_ADDRESS to that server's loopback port. Each test gets a new OrangeImpl and
 * writes its launching data to a shared temp file, which the server rereads on each request.
 * Asynchronous calls become plain results by pumping Engine.RunFrame until the callback fires or
 * ten seconds pass. Assertions on what reached the server read the server's printed lines,
 * counting only those added since the test began. A few tests instead build or check protocol
 * messages directly, with no network.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CaldaNix.Internal;
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using Newtonsoft.Json.Linq;
using SignInStandIn;
using Talvovik;
using UnityEngine;
using Xunit;
using Codes = CaldaNix.OrangeException.ExceptionType;

// The SDK keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaNix.Tests
{
    /// <summary>
    /// Drives the SDK as a game does, against the sign-in stand-in on a free loopback port, and
    /// runs the Unity stand-in's frame loop until each callback fires.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// Pairs of key=value joined by &amp;; the Hangame tests check that renewal keeps P0 and P1
        /// and replaces P4 and P8.
        /// </summary>
        private const string GameInfo = "P0=1001&P1=test-game&P4=old-token&P8=old-web";
        /// <summary>
        /// One temp file for all tests: Launch overwrites it before each launching request, so two
        /// tests running at once would clobber each other's data.
        /// </summary>
        private static readonly string dataFile = Path.GetTempFileName();
        /// <summary>
        /// The launching.json copied beside the test binaries; Launch deep-clones it, so one test's
        /// changes never carry into the next.
        /// </summary>
        private static readonly JObject shippedData = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "launching.json")));
        /// <summary>
        /// Declared after dataFile because static initializers run in textual order, and
        /// StartServer already needs dataFile.
        /// </summary>
        private static readonly StandInServer server = StartServer();

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh SDK object;
        /// static SDK state still carries over, which is why each test calls Init or Launch again.
        /// </summary>
        private readonly OrangeImpl orange = new OrangeImpl();
        /// <summary>
        /// The number of lines the server had printed when this instance was made, so Served shows
        /// only this test's lines.
        /// </summary>
        private readonly int seen = server.Served.Length;

        private IAuth Auth
        {
            get { return orange.GetComponent<IAuth>(); }
        }

        /// <summary>
        /// The lines the stand-in printed during this test.
        /// </summary>
        private IEnumerable<string> Served
        {
            get { return server.Served.Skip(seen); }
        }

        [Fact]
        public void InitConfiguresTheGameAndServesTheComponents()
        {
            Assert.True(orange.Init(42, "init-game", "4.5.6", MarketType.None, ServiceZone.Real, Platform.Standalone));
            // ServiceZone comes back as the enum's name, "Real".
            Assert.Equal((42, "init-game", "4.5.6", "Real"), (orange.GameNo, orange.GameId, orange.GameVersion, orange.ServiceZone));
            Assert.NotNull(orange.GetComponent<ILaunching>());
            Assert.NotNull(orange.GetComponent<IAuth>());
            Assert.NotNull(orange.GetComponent<IPlayer>());
            Assert.NotNull(orange.GetComponent<IProfile>());

            // A zero game number, an empty game id or an empty version each makes Init return
            // false.
            Assert.False(new OrangeImpl().Init(0, "game", "1", MarketType.None, ServiceZone.Real, Platform.Standalone));
            Assert.False(new OrangeImpl().Init(1, "", "1", MarketType.None, ServiceZone.Real, Platform.Standalone));
            Assert.False(new OrangeImpl().Init(1, "game", "", MarketType.None, ServiceZone.Real, Platform.Standalone));
        }

        [Fact]
        public void LaunchingSetsTheServiceDomainAndMapsTheState()
        {
            // State "8" is to map to code 105, within the launching range 100 to 112, and
            // stateMessage becomes the state's Message.
            OrangeResult result = Launch(data =>
            {
                data["state"] = "8";
                data["stateMessage"] = "inspection";
                data["serviceDomain"] = "launching-test";
            });

            Assert.True(result.IsSuccess());
            Assert.Equal("launching-test", OrangeGameInfo.ServiceDomain);
            OrangeResult state = orange.GetComponent<ILaunching>().GetLaunchingState();
            Assert.Equal((105, "inspection"), (state.Code, state.Message));
        }

        [Theory]
        [InlineData(true, "toast")]
        [InlineData(false, "neo")]
        public void GuestLoginSignsInThroughTheGamesBackendAndKeepsTheMemberNumber(bool toast, string backend)
        {
            Launch(data => data["isToastGame"] = toast);

            Assert.True(Wait(callback => Auth.Login(LoginType.GUEST, null, callback)).IsSuccess());
            long memberNo = orange.MemberNo;
            Assert.True(orange.IsLoggedIn);
            Assert.Equal("guest", orange.LoggedInType);
            Assert.Equal("player" + memberNo, orange.GetComponent<IPlayer>().Nickname);
            // The ticket begins with the launching info's client id and a colon.
            Assert.StartsWith(LaunchingInfo.ClientId + ":", orange.Ticket);
            // The server's line ends with "member N", so this ties the login the server saw to the
            // member number the SDK kept.
            Assert.Contains(Served, line => line.StartsWith(backend + " guest login") && line.EndsWith("member " + memberNo));

            Assert.True(Wait(Auth.Logout).IsSuccess());
            Assert.Contains(backend + " logout member " + memberNo + ": signed out", Served);
            Assert.True(Wait(callback => Auth.Login(LoginType.GUEST, null, callback)).IsSuccess());
            Assert.Equal(memberNo, orange.MemberNo);
        }

        [Fact]
        public void TestLoginSendsTheGivenUuid()
        {
            Launch();

            Assert.True(Wait(callback => Auth.TestLogin("uuid-under-test", callback)).IsSuccess());
            Assert.Contains(Served, line => line.StartsWith("toast guest login guest uuid-under-test:"));
        }

        [Theory]
        [InlineData(true, "toast oauth login facebook toast-fb-token:")]
        [InlineData(false, "neo oauth login facebook fb-token:")]
        public void FacebookLoginExchangesTheTokenInAToastGameOnly(bool toast, string login)
        {
            Launch(data => data["isToastGame"] = toast);
            // Set before login so that the Neo OAuth request can carry it as the profile's userID.
            orange.GetComponent<IProfile>().SocialUserId = "fb-user";

            // In a Toast game, fb-token first goes to tokenLogin.nhn, which answers
            // "toast-fb-token", and that token is what the OAuth login sends; a Neo game sends
            // fb-token unchanged.
            Assert.True(Wait(callback => Auth.Login(LoginType.FACEBOOK, Token("fb-token"), callback)).IsSuccess());
            Assert.Equal("facebook", orange.LoggedInType);
            Assert.Equal(toast, Served.Any(line => line.StartsWith("token exchange facebook fb-token")));
            // Only the Neo request carries the social profile.
            Assert.Contains(Served, line => line.StartsWith(login) && (toast || line.EndsWith(", profile fb-user")));
        }

        [Fact]
        public void HangameLoginKeepsTheGameInfoStringAndTheRenewalRewritesIt()
        {
            Launch();
            // The interval is static, so the test shrinks it to 0.2 seconds and restores it in
            // finally for the tests that follow.
            float interval = OrangeGameInfo.RenewalInterval;
            OrangeGameInfo.RenewalInterval = 0.2f;
            try
            {
                Assert.True(Wait(callback => Auth.LoginWithAccessToken(LoginType.HANGAME, Hangame(), callback)).IsSuccess());
                Assert.Equal(GameInfo, orange.GameInfoString);

                // Waits up to ten seconds for the first renewal to rewrite the string.
                RunFrames(10, () => orange.GameInfoString != GameInfo);
                // Turns "P0=1001&P1=test-game&..." into P0 → 1001, P1 → test-game and so on.
                Dictionary<string, string> parts = orange.GameInfoString.Split('&').Select(part => part.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
                Assert.Equal(("1001", "test-game"), (parts["P0"], parts["P1"]));
                Assert.NotEqual("old-token", parts["P4"]);
                Assert.NotEqual("old-web", parts["P8"]);
                Assert.Equal(parts["P4"], OrangeGameInfo.Token);
                // The renewal posts memberno from P0 (1001) and accesstoken from the old P4; the
                // server's new access token must become the new P4.
                Assert.Contains("ticket renewal member 1001 token old-token: " + parts["P4"], Served);
            }
            finally
            {
                OrangeGameInfo.RenewalInterval = interval;
            }
        }

        [Fact]
        public void HeartbeatsGoOutWhileSignedInAndStopAfterLogout()
        {
            Launch();
            float interval = OrangeGameInfo.HeartbeatInterval;
            // Shrunk so that a beat goes out within a few frames; finally restores it for the
            // tests that follow.
            OrangeGameInfo.HeartbeatInterval = 0.1f;
            try
            {
                Assert.True(Wait(callback => Auth.Login(LoginType.GUEST, null, callback)).IsSuccess());
                string beat = "heartbeat member " + orange.MemberNo;
                RunFrames(10, () => Served.Any(line => line.StartsWith(beat)));
                Assert.Contains(Served, line => line.StartsWith(beat));

                Assert.True(Wait(Auth.Logout).IsSuccess());
                // Waits 0.2 seconds after logout so a beat already on its way can land before
                // counting; a whole second later, the count must not have grown.
                RunFrames(0.2, () => false);
                int beats = Served.Count(line => line.StartsWith("heartbeat"));
                RunFrames(1, () => false);
                Assert.Equal(beats, Served.Count(line => line.StartsWith("heartbeat")));
            }
            finally
            {
                OrangeGameInfo.HeartbeatInterval = interval;
            }
        }

        [Fact]
        public void LogoutSignsOutAndForgetsThePlayer()
        {
            Launch();
            Assert.True(Wait(callback => Auth.LoginWithAccessToken(LoginType.HANGAME, Hangame(), callback)).IsSuccess());

            Assert.True(Wait(Auth.Logout).IsSuccess());
            Assert.False(orange.IsLoggedIn);
            // Logout sets the strings to "" rather than null and sets the member number to 0.
            Assert.Equal(("", "", "", 0L), (orange.LoggedInType, orange.Ticket, orange.GameInfoString, orange.MemberNo));
            Assert.Null(orange.GetComponent<IPlayer>().Nickname);
        }

        [Fact]
        public void LoginsWhileOneWaitsAreRejectedAndLeaveItRunning()
        {
            Launch();
            OrangeResult first = null;
            // Not waited on, so the Hangame login stays pending while the two logins below are
            // tried.
            Auth.LoginWithAccessToken(LoginType.HANGAME, Hangame(), result => first = result);

            // Each second login gets DUPLICATED_REQUEST straight away, and the pending login still
            // succeeds with its game info intact.
            Assert.Equal(Codes.DUPLICATED_REQUEST, Wait(callback => Auth.Login(LoginType.GUEST, null, callback)).Code);
            Assert.Equal(Codes.DUPLICATED_REQUEST, Wait(callback => Auth.Login(LoginType.FACEBOOK, Token("fb-token"), callback)).Code);
            RunFrames(10, () => first != null);
            Assert.True(first.IsSuccess());
            Assert.Equal(GameInfo, orange.GameInfoString);
        }

        [Fact]
        public void TokenLoginsWithoutAUsableTokenFail()
        {
            Launch();

            // Hangame data with no accessToken key is a parameter error; a Facebook login with an
            // empty token gives AUTH_FAILED; neither signs in.
            Assert.Equal(Codes.FORBIDDEN_PARAMETER_ERROR, Wait(callback => Auth.LoginWithAccessToken(LoginType.HANGAME, new Dictionary<string, string>(), callback)).Code);
            Assert.Equal(Codes.AUTH_FAILED, Wait(callback => Auth.Login(LoginType.FACEBOOK, Token(""), callback)).Code);
            Assert.False(orange.IsLoggedIn);
        }

        [Fact]
        public void ARequestTheServerNeverAnswersTimesOut()
        {
            Launch();
            // Connections to this listener complete into its backlog, but no frame ever comes
            // back.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            float timeout = OrangeGameInfo.RequestTimeout;
            OrangeGameInfo.RequestTimeout = 0.3f;
            OrangeLink.Close();
            OrangeLink.Init("127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            try
            {
                Assert.Equal(Codes.REQUEST_TIMEOUT, Wait(callback => Auth.Login(LoginType.GUEST, null, callback)).Code);
            }
            finally
            {
                OrangeGameInfo.RequestTimeout = timeout;
                OrangeLink.Close();
                OrangeLink.Init(OrangeGameInfo.ServerAddress);
                silent.Stop();
            }
        }

        [Fact]
        public void AnAnswerToAnotherTransactionOrWithAFailStatusIsNoSuccess()
        {
            AuthMessage message = new AuthMessage(42, 7, 0);

            // An answer for transaction 43, when the message holds 42, is DIFFERENT_TRANSACTION; a
            // matching id with status 9 is RESULT_FAIL with 9 as DetailCode.
            Assert.Equal(Codes.DIFFERENT_TRANSACTION, Check(message, 43, 0).Code);
            OrangeResult failed = Check(message, 42, 9);
            Assert.Equal((Codes.RESULT_FAIL, 9), (failed.Code, failed.DetailCode));
        }

        [Theory]
        [InlineData("0", 0)]
        [InlineData("1", 101)]
        [InlineData("2", 102)]
        [InlineData("3", 103)]
        [InlineData("4", 104)]
        [InlineData("8", 105)]
        [InlineData("10", 106)]
        [InlineData("20", 107)]
        [InlineData("91", 108)]
        [InlineData("92", 109)]
        [InlineData("98", 110)]
        [InlineData("99", 111)]
        [InlineData("5", 112)]
        public void LaunchingStatesMapToTheirCodes(string state, int code)
        {
            // Only Init is needed: State is set on the static LaunchingInfo directly, so no
            // launching request goes out; for example "8" gives 105 and "5" gives 112.
            Init();
            LaunchingInfo.State = state;

            Assert.Equal(code, orange.GetComponent<ILaunching>().GetLaunchingState().Code);
        }

        [Fact]
        public void ALaunchingAnswerWithAnApplicationErrorGivesCode100()
        {
            OrangeResult result = Launch(data =>
            {
                // An error in the launching answer gives code 100, with errorMessage as Message
                // and the error number as DetailCode.
                data["error"] = "7";
                data["errorMessage"] = "closed";
            });

            Assert.Equal((100, "closed", 7), (result.Code, result.Message, result.DetailCode));
        }

        [Fact]
        public void TransactionIdsUseEveryByte()
        {
            // Sixteen ids, at least one of which must have a nonzero low byte; ids that were all
            // multiples of 256 would leave the lowest byte unused.
            Assert.Contains(Enumerable.Range(0, 16).Select(i => TalvovikUtil.CreateTransactionId()), id => id % 256 != 0);
        }

        [Fact]
        public void ARequestEndsWhereItsMessageEnds()
        {
            byte[] bytes = new HeartbeatMessage(1, 7, 1001).MakeReqHeartbeat(1, "1.2.3", OrangeGameInfo.SdkVersion);
            MemoryStream stream = new MemoryStream(bytes);
            new ReqHeartBeat2().Load(new BinaryReader(stream));

            Assert.Equal(bytes.Length, stream.Position);
        }

        private static StandInServer StartServer()
        {
            // Port 0 lets the system pick a free port.
            StandInServer started = new StandInServer(0, dataFile);
            // The same loopback address that the timeout test later restores through
            // OrangeGameInfo.ServerAddress.
            Environment.SetEnvironmentVariable("CALDANIX_SERVER_ADDRESS", "127.0.0.1:" + started.Port);
            return started;
        }

        private void Init()
        {
            Assert.True(orange.Init(7, "test-game", "1.2.3", MarketType.None, ServiceZone.Real, Platform.Standalone));
        }

        /// <summary>
        /// Writes the stand-in's launching data, the shipped file with the test's changes, then
        /// inits the SDK and loads the launching info.
        /// </summary>
        private OrangeResult Launch(Action<JObject> change = null)
        {
            JObject data = (JObject)shippedData.DeepClone();
            if (change != null)
                change(data);
            File.WriteAllText(dataFile, data.ToString());
            Init();
            // Passed as a method group, so LoadLaunchingInfo receives Wait's callback.
            return Wait(orange.GetComponent<ILaunching>().LoadLaunchingInfo);
        }

        private static OrangeResult Wait(Action<OrangeDelegate> call)
        {
            OrangeResult result = null;
            // The callback only stores the answer; the SDK's coroutines step, and can call it,
            // only while the frames below run.
            call(answer => result = answer);
            RunFrames(10, () => result != null);
            // After ten seconds with no answer, this fails the test instead of letting it hang.
            Assert.NotNull(result);
            return result;
        }

        private static void RunFrames(double seconds, Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Engine.RunFrame();
                Thread.Sleep(5);
            }
        }

        private static Dictionary<string, string> Token(string token)
        {
            // Login data that holds only an accessToken entry.
            return new Dictionary<string, string> { { "accessToken", token } };
        }

        private static Dictionary<string, string> Hangame()
        {
            return new Dictionary<string, string> { { "accessToken", "hg-token" }, { "gameInfoString", GameInfo } };
        }

        private static OrangeResult Check(AuthMessage message, long transactionId, int status)
        {
            // Serializes a Toast guest login answer with the given header fields and hands its
            // bytes to the message's check, as if they had come off the link.
            AnsToastGuestLogin answer = new AnsToastGuestLogin();
            answer.header.transactionId = transactionId;
            answer.header.status = status;
            MemoryStream stream = new MemoryStream();
            answer.Save(new BinaryWriter(stream));
            long memberNo = 0;
            string text = null;
            // One variable is passed for all four string outputs, because only the returned result
            // is tested.
            return message.CheckAnsToastGuestLogin(stream.ToArray(), ref memberNo, ref text, ref text, ref text, ref text);
        }
    }
}
