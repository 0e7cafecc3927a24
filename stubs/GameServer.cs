// Stands in for the game's score server (https://game-api.example/v2/kira/game/), which can't be had
// here. Callers point the game at it with WebRequest.DefaultWebProxy = new WebProxy(
// "http://127.0.0.1:PORT/") and trust its Certificate. It answers only in the tunnel that an https
// request opens at that proxy, over TLS, and refuses plain requests. It keeps the scores that players
// save, per game code, each player known by X-ACCESS-TOKEN, and answers every request from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;

public class GameServer
{
    public static readonly X509Certificate2 Certificate = new CertificateRequest("CN=game-api.example", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    private readonly HttpListener listener = new HttpListener();
    private readonly TcpListener proxy;
    // The plain listener that the tunnels lead to.
    private readonly int inner = FreePort();
    // Tokens in the order first seen: the player at index i is userId i + 1.
    private readonly List<string> players = new List<string>();
    private readonly List<(string code, string token, int score, DateTime day)> saved = new List<(string, string, int, DateTime)>();

    public GameServer(int port)
    {
        listener.Prefixes.Add("http://+:" + inner + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        proxy = new TcpListener(IPAddress.Loopback, port);
        proxy.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        proxy.Stop();
        listener.Close();
    }

    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = proxy.AcceptTcpClient();
            }
            catch (Exception)
            {
                return; // stopped
            }
            new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
        }
    }

    // Reads the proxy request up to its blank line. CONNECT opens a TLS tunnel to the plain listener;
    // any other request is refused.
    private void Tunnel(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string head = "";
                while (!head.EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                    {
                        return;
                    }
                    head += (char)b;
                }
                if (!head.StartsWith("CONNECT "))
                {
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    return;
                }
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                using SslStream tls = new SslStream(stream);
                tls.AuthenticateAsServer(Certificate);
                using TcpClient plain = new TcpClient("127.0.0.1", inner);
                Task.WaitAny(tls.CopyToAsync(plain.GetStream()), plain.GetStream().CopyToAsync(tls));
            }
            catch (Exception)
            {
                // The client left or refused the certificate: the tunnel ends.
            }
        }
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return; // stopped
            }
            string reply;
            lock (saved)
            {
                reply = Answer(context.Request);
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    // Paths: /v2/kira/game/{code}/save/{score}, …/get/my, …/get/day/rank, …/get/all/rank,
    // …/get/friend/rank.
    private string Answer(HttpListenerRequest request)
    {
        string token = request.Headers["X-ACCESS-TOKEN"];
        if (string.IsNullOrEmpty(token))
        {
            return JsonMapper.ToJson(new { state = 1, message = "no token" });
        }
        if (!players.Contains(token))
        {
            players.Add(token);
        }
        string[] parts = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string code = parts[3];
        string action = string.Join("/", parts.Skip(4));
        if (request.HttpMethod == "POST" && parts[4] == "save")
        {
            saved.Add((code, token, int.Parse(parts[5]), DateTime.Today));
            return JsonMapper.ToJson(new { state = 0, message = "ok" });
        }
        if (action == "get/my")
        {
            var data = new { dayScore = Best(code, token, true) ?? 0, topScore = Best(code, token, false) ?? 0 };
            return JsonMapper.ToJson(new { state = 0, message = "ok", data });
        }
        if (action == "get/day/rank" || action == "get/all/rank" || action == "get/friend/rank")
        {
            // No friend lists here: every player counts as a friend.
            bool today = action == "get/day/rank";
            var rows = players.Select(player => new
            {
                userId = Id(player),
                userName = "player" + Id(player),
                score = Best(code, player, today),
                headPath = "http://game-api.example/head/" + Id(player) + ".png"
            });
            var data = rows.Where(row => row.score != null).OrderByDescending(row => row.score).ToList();
            return JsonMapper.ToJson(new { state = 0, message = "ok", data });
        }
        return JsonMapper.ToJson(new { state = 1, message = "not found" });
    }

    private string Id(string token)
    {
        return (players.IndexOf(token) + 1).ToString();
    }

    // The player's best score for the game, of today or of all time; null when there is none.
    private int? Best(string code, string token, bool today)
    {
        return saved.Where(s => s.code == code && s.token == token && (!today || s.day == DateTime.Today)).Max(s => (int?)s.score);
    }
}
