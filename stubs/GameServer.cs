// Stands in for the game's score server (http://game-api.example/v2/kira/game/), which can't be had
// here. Callers point the game at it with WebRequest.DefaultWebProxy = new WebProxy(
// "http://127.0.0.1:PORT/"). It keeps the scores that players save, per game code, each player known
// by X-ACCESS-TOKEN, and answers every request from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

public class GameServer
{
    private readonly HttpListener listener = new HttpListener();
    // Tokens in the order first seen: the player at index i is userId i + 1.
    private readonly List<string> players = new List<string>();
    private readonly List<(string code, string token, int score, DateTime day)> saved = new List<(string, string, int, DateTime)>();

    public GameServer(int port)
    {
        listener.Prefixes.Add("http://+:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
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
