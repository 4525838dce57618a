// A stand-in for the sign-in server, not the service: it signs anyone in, keeps its members in
// memory and listens on loopback only, so that every job of the SDK runs on this machine. Over
// TCP, in OrangeLink's framing and the SDK's own protocol classes: launching info (from the data
// file, read at each request), guest and OAuth login, logout and heartbeat. Over HTTP: the token
// exchange (tokenLogin.nhn) and the ticket renewal. It prints one line per request it serves.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using CaldaNix.Internal.XDR;
using Newtonsoft.Json.Linq;

namespace SignInStandIn
{
    public class StandInServer
    {
        private readonly TcpListener tcp;
        private readonly HttpListener http = new HttpListener();
        private readonly string httpRoot;
        private readonly string dataFile;
        private readonly Dictionary<string, long> members = new Dictionary<string, long>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<string> served = new List<string>();

        /// <summary>
        /// Listens for the SDK on the TCP port (0 takes a free one), and for HTTP on a free port
        /// that the launching answer names.
        /// </summary>
        public StandInServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            httpRoot = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            http.Prefixes.Add(httpRoot);
            http.Start();
            Run(AcceptLoop);
            Run(HttpLoop);
        }

        public int Port
        {
            get { return ((IPEndPoint)tcp.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The lines printed so far, one per request served.
        /// </summary>
        public string[] Served
        {
            get { lock (served) return served.ToArray(); }
        }

        /// <summary>
        /// Port: SIGNIN_STANDIN_PORT, by default 7900. Data file: the first argument.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("SIGNIN_STANDIN_PORT") ?? "7900");
            StandInServer server = new StandInServer(port, args.Length > 0 ? args[0] : "stubs/SignInServer/launching.json");
            Console.WriteLine("sign-in stand-in: TCP 127.0.0.1:{0}, HTTP {1}", server.Port, server.httpRoot);
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Run(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = tcp.AcceptTcpClient();
                Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    while (true)
                    {
                        byte[] answer = Answer(OrangeLink.ReadFrame(client.GetStream()));
                        if (answer != null)
                            OrangeLink.WriteFrame(client.GetStream(), answer);
                    }
                }
                catch (IOException)
                {
                    // The SDK closed the connection.
                }
            }
        }

        private byte[] Answer(byte[] frame)
        {
            int kind = 0;
            new XdrStream(new BinaryReader(new MemoryStream(frame))).Int(ref kind);
            XdrMessage request = new XdrMessage[]
            {
                new ReqNeoGuestLogin(), new ReqToastGuestLogin(), new ReqNeoLoginByOAuth(), new ReqToastLoginByOAuth(),
                new ReqNeoLogout(), new ReqToastLogout(), new ReqHeartBeat2(), new ReqLoadLaunchingInfo(),
            }.First(r => r.Kind == kind);
            request.Load(new BinaryReader(new MemoryStream(frame)));

            switch (request)
            {
                case ReqNeoGuestLogin r:
                    return Login(r.header, new AnsNeoGuestLogin(), "neo guest login", "guest " + r.clientUUID);
                case ReqToastGuestLogin r:
                    return Login(r.header, new AnsToastGuestLogin(), "toast guest login", "guest " + r.clientUUID);
                case ReqNeoLoginByOAuth r:
                    return Login(r.header, new AnsNeoLoginByOAuth(), "neo oauth login", r.oAuthProvider + " " + r.oAuthData.token,
                        ", profile " + r.oAuthProfile.userID);
                case ReqToastLoginByOAuth r:
                    return Login(r.header, new AnsToastLoginByOAuth(), "toast oauth login", r.oAuthProvider + " " + r.oAuthData.token);
                case ReqNeoLogout r:
                    return Logout(r.header, new AnsNeoLogout(), "neo logout", r.token);
                case ReqToastLogout r:
                    return Logout(r.header, new AnsToastLogout(), "toast logout", r.token);
                case ReqHeartBeat2 r:
                    // OrangeLink awaits no answer to a heartbeat.
                    Print("heartbeat member {0} {1}", r.header.memberNo, r.extraDataInfo);
                    return null;
                default:
                    return Launching((ReqLoadLaunchingInfo)request);
            }
        }

        /// <summary>
        /// One member number for each key, the same again for the same key, and a fresh token.
        /// The printed line ends with the profile given, if any.
        /// </summary>
        private byte[] Login(ReqHeader request, AnsNeoGuestLogin answer, string what, string key, string profile = "")
        {
            long memberNo;
            lock (members)
            {
                if (!members.TryGetValue(key, out memberNo))
                    members[key] = memberNo = 100001 + members.Count;
                answer.token = Guid.NewGuid().ToString("N");
                tokens.Add(answer.token);
            }
            answer.memberData.memberNo = memberNo;
            answer.memberData.nickname = "player" + memberNo;
            answer.memberData.photoURL = httpRoot + "photo/" + memberNo + ".png";
            answer.memberData.thumbnailURL = httpRoot + "thumbnail/" + memberNo + ".png";
            Print("{0} {1}: member {2}{3}", what, key, memberNo, profile);
            return Reply(answer, answer.header, request, 0);
        }

        private byte[] Logout(ReqHeader request, AnsNeoLogout answer, string what, string token)
        {
            bool issued;
            lock (members)
                issued = tokens.Remove(token);
            Print("{0} member {1}: {2}", what, request.memberNo, issued ? "signed out" : "unknown token");
            return Reply(answer, answer.header, request, issued ? 0 : 1);
        }

        private byte[] Launching(ReqLoadLaunchingInfo request)
        {
            JObject info = JObject.Parse(File.ReadAllText(dataFile));
            info["toastAuthUrl"] = httpRoot;
            info["ticketRenewalUrl"] = httpRoot + "renewTicket";
            Print("launching {0}: state {1}", request.query, info["state"]);
            AnsLoadLaunchingInfo answer = new AnsLoadLaunchingInfo { launchingInfo = info.ToString(Newtonsoft.Json.Formatting.None) };
            return Reply(answer, answer.header, request.header, 0);
        }

        private static byte[] Reply(XdrMessage answer, AnsHeader header, ReqHeader request, int status)
        {
            header.transactionId = request.transactionId;
            header.status = status;
            MemoryStream stream = new MemoryStream();
            answer.Save(new BinaryWriter(stream));
            return stream.ToArray();
        }

        private void HttpLoop()
        {
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                JObject answer = new JObject();
                string path = context.Request.Url.AbsolutePath;
                if (path == "/tokenLogin.nhn")
                {
                    string snsToken = context.Request.QueryString["snsToken"];
                    if (!string.IsNullOrEmpty(snsToken))
                        answer["accessToken"] = "toast-" + snsToken;
                    Print("token exchange {0} {1}: {2}", context.Request.QueryString["snsCd"], snsToken, answer["accessToken"]);
                }
                else if (path == "/renewTicket")
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    answer["accessToken"] = Guid.NewGuid().ToString("N");
                    answer["webTicket"] = Guid.NewGuid().ToString("N");
                    lock (members)
                        tokens.Add((string)answer["accessToken"]);
                    Print("ticket renewal member {0} token {1}: {2}", form["memberno"], form["accesstoken"], answer["accessToken"]);
                }
                else
                    context.Response.StatusCode = 404;

                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private void Print(string format, params object[] args)
        {
            string line = string.Format(format, args);
            lock (served)
                served.Add(line);
            Console.WriteLine(line);
        }
    }
}
