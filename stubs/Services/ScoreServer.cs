// Plain stand-in of the game's online score server (OnlineDB.serverURL): an HttpListener on a free
// port (prefix http://+:PORT/), its data in memory for the life of the process. It answers the
// actions the game sends: the `action` query parameter, the form fields in the urlencoded POST
// body. The host sends the game's fixed URL here through the standard http_proxy setting.
// With the setting SCORE_SERVER_DATA (a folder), it also keeps its data in scores.json there: read
// back at start and written after each request, so runs of the host one after another (one device
// each, see DEVICE_ID) share one server.
//
// API, for the host and tests only (namespace ScoreServerStandIn):
//   ScoreServer.Start()  starts it and returns its port; again after Stop, on the same port.
//   ScoreServer.Stop()   stops listening, so requests fail as with an unreachable server.
//
// Replies, KEY=value joined by '&'; n is one digit (board slot 0-5, rival slot 0-2):
//   setName    (id, name, hat, color, value, check)  SUCCESS=1&PID=<player id of the device>
//   setFBid    (id, FBid, check)                     SUCCESS=1
//   insert     (name, time, track, id, ghost, check) the board, after keeping the device's best
//   query      (type, track, id)                     the board:
//              SUCCESS=1&NAMEn=..&TIMEn=..&POSn=.. for the top six, then PLACEMENT=<the device's
//              rank, 0 none>&BEST=<1 if this insert became its best, else 0>&NUMSCORES=<players
//              on the track>&ADDTIME=<the device's time on the server, 0 none>
//   getPlace   (track, id, time1..time7)             SUCCESS=1, then for each sent time
//              TRACK=<world*100+t>&PLACEMENT=..&NUMSCORES=..&ADDTIME=.. (the device's time on the
//              server and its rank; without one, the sent time and the rank it would have)
//   setMedals  (id, medals, pickups, check)          SUCCESS=1&MEDALS=..&PICKUPS=.. (best reported)
//   checkRival (onlineId)                            SUCCESS=1&NAME=.. for a known player
//   getRivals  (fbIdN, onlineIdN)                    SUCCESS=1&IDn=..&HATn=..&COLn=..&VALn=.. for
//              each slot whose Facebook id or player id is known
//   getGhost   (track = world*100, playerId)         SUCCESS=1, then for each track of the world
//              where that player has a time TRACK=<t>&NAME=..&TIME=..&GHOST=..
// A wrong or missing check, a missing field, an unknown player or action answers SUCCESS=0.
// Times are whole milliseconds; track codes are world*100+track.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Web;

namespace ScoreServerStandIn
{
	public static class ScoreServer
	{
		// The salts the game hashes its check fields with (ClientCryptConstants.kStr1,
		// OnlineDB.kAppId, OnlineDB.myNum and the literal salt of GameOptions).
		private const string kStr1 = "q7Rn2vXc";
		private const string kAppId = "rk83fJq1";
		private const string myNum = "5";
		private const string nameSalt = "CHECK_SALT_PLACEHOLDER";
		private const int boardSize = 6;
		private const int tracksPerWorld = 7;
		private const int rivalSlots = 3;

		private class Player
		{
			public int id;
			public string device;
			public string name = string.Empty;
			public string fbId = string.Empty;
			public int hat, color, value, medals, pickups;
		}

		private class Entry
		{
			public Player player;
			public string name;
			public int time;
			public string ghost;
			public long order;
		}

		private class Saved
		{
			public Dictionary<string, Player> players;
			public Dictionary<int, List<Entry>> boards;
		}

		private static readonly object gate = new object();
		private static readonly JsonSerializerOptions saveOptions = new JsonSerializerOptions { IncludeFields = true, ReferenceHandler = ReferenceHandler.Preserve };
		private static Dictionary<string, Player> players = new Dictionary<string, Player>();
		private static Dictionary<int, List<Entry>> boards = new Dictionary<int, List<Entry>>();
		private static int nextId = 1;
		private static long nextOrder;
		private static HttpListener listener;
		private static int port;

		public static int Start()
		{
			lock (gate)
			{
				if (listener != null)
				{
					return port;
				}
				if (port == 0)
				{
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				Load();
				// "+" takes any Host header: the proxied requests carry the game's own host name (a
				// 127.0.0.1 prefix would answer them 404). On Linux it needs no root.
				HttpListener running = new HttpListener();
				running.Prefixes.Add("http://+:" + port + "/");
				running.Start();
				listener = running;
				new Thread(() => Serve(running)) { IsBackground = true, Name = "ScoreServer" }.Start();
				return port;
			}
		}

		public static void Stop()
		{
			lock (gate)
			{
				if (listener != null)
				{
					listener.Close();
					listener = null;
				}
			}
		}

		private static void Serve(HttpListener l)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = l.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				try
				{
					string body;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
					string reply;
					lock (gate)
					{
						reply = Answer(context.Request.QueryString["action"], HttpUtility.ParseQueryString(body));
						Save();
					}
					byte[] bytes = Encoding.UTF8.GetBytes(reply);
					context.Response.ContentType = "text/plain; charset=utf-8";
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
					context.Response.Abort();
				}
			}
		}

		private static string Answer(string action, NameValueCollection form)
		{
			switch (action)
			{
				case "setName": return SetName(form);
				case "setFBid": return SetFacebookId(form);
				case "insert": return Insert(form);
				case "query": return Board(Track(form), Device(form), false);
				case "getPlace": return GetPlace(form);
				case "setMedals": return SetMedals(form);
				case "checkRival": return CheckRival(form);
				case "getRivals": return GetRivals(form);
				case "getGhost": return GetGhost(form);
				default: return "SUCCESS=0";
			}
		}

		private static string SetName(NameValueCollection form)
		{
			string id = form["id"], name = form["name"];
			if (string.IsNullOrEmpty(id) || name == null || form["check"] != Md5(name + kAppId + nameSalt + id))
			{
				return "SUCCESS=0";
			}
			Player player = PlayerOf(id);
			player.name = name;
			player.hat = Int(form["hat"]);
			player.color = Int(form["color"]);
			player.value = Int(form["value"]);
			return "SUCCESS=1&PID=" + player.id;
		}

		private static string SetFacebookId(NameValueCollection form)
		{
			string id = form["id"], fbId = form["FBid"];
			if (string.IsNullOrEmpty(id) || fbId == null || form["check"] != Md5(fbId + kAppId + nameSalt + id))
			{
				return "SUCCESS=0";
			}
			PlayerOf(id).fbId = fbId;
			return "SUCCESS=1";
		}

		private static string Insert(NameValueCollection form)
		{
			string id = form["id"], name = form["name"];
			int time = Int(form["time"]), track = Track(form);
			if (string.IsNullOrEmpty(id) || name == null || time <= 0 ||
			    form["check"] != Md5(name + time + myNum + kStr1 + track))
			{
				return "SUCCESS=0";
			}
			Player player = PlayerOf(id);
			player.name = name;
			List<Entry> board = BoardOf(track);
			Entry entry = board.Find(e => e.player == player);
			bool best = entry == null || time < entry.time;
			if (best)
			{
				if (entry == null)
				{
					entry = new Entry { player = player };
					board.Add(entry);
				}
				entry.name = name;
				entry.time = time;
				entry.ghost = form["ghost"] ?? string.Empty;
				entry.order = nextOrder++;
				board.Sort((a, b) => a.time != b.time ? a.time.CompareTo(b.time) : a.order.CompareTo(b.order));
			}
			return Board(track, id, best);
		}

		private static string Board(int track, string device, bool best)
		{
			List<Entry> board = BoardOf(track);
			StringBuilder reply = new StringBuilder("SUCCESS=1");
			for (int i = 0; i < board.Count && i < boardSize; i++)
			{
				reply.Append("&NAME" + i + "=" + Clean(board[i].name) + "&TIME" + i + "=" + board[i].time + "&POS" + i + "=" + (i + 1));
			}
			int rank = board.FindIndex(e => e.player.device == device) + 1;
			reply.Append("&PLACEMENT=" + rank + "&BEST=" + (best ? 1 : 0) + "&NUMSCORES=" + board.Count);
			reply.Append("&ADDTIME=" + (rank > 0 ? board[rank - 1].time : 0));
			return reply.ToString();
		}

		private static string GetPlace(NameValueCollection form)
		{
			int world = Track(form) / 100;
			string device = Device(form);
			StringBuilder reply = new StringBuilder("SUCCESS=1");
			for (int t = 1; t <= tracksPerWorld; t++)
			{
				int sent = Int(form["time" + t]);
				if (sent <= 0)
				{
					continue;
				}
				List<Entry> board = BoardOf(world * 100 + t);
				int rank = board.FindIndex(e => e.player.device == device) + 1;
				int time = rank > 0 ? board[rank - 1].time : sent;
				int count = board.Count;
				if (rank == 0)
				{
					rank = board.FindAll(e => e.time <= sent).Count + 1;
					count++;
				}
				reply.Append("&TRACK=" + (world * 100 + t) + "&PLACEMENT=" + rank + "&NUMSCORES=" + count + "&ADDTIME=" + time);
			}
			return reply.ToString();
		}

		private static string SetMedals(NameValueCollection form)
		{
			string id = form["id"];
			int medals = Int(form["medals"]), pickups = Int(form["pickups"]);
			if (string.IsNullOrEmpty(id) || form["check"] != Md5(id + medals + pickups + myNum + kStr1))
			{
				return "SUCCESS=0";
			}
			Player player = PlayerOf(id);
			player.medals = Math.Max(player.medals, medals);
			player.pickups = Math.Max(player.pickups, pickups);
			return "SUCCESS=1&MEDALS=" + player.medals + "&PICKUPS=" + player.pickups;
		}

		private static string CheckRival(NameValueCollection form)
		{
			Player player = PlayerById(Int(form["onlineId"]));
			return player == null ? "SUCCESS=0" : "SUCCESS=1&NAME=" + Clean(player.name);
		}

		private static string GetRivals(NameValueCollection form)
		{
			StringBuilder reply = new StringBuilder("SUCCESS=1");
			for (int i = 0; i < rivalSlots; i++)
			{
				string fbId = form["fbId" + i];
				Player player = null;
				if (!string.IsNullOrEmpty(fbId))
				{
					foreach (Player p in players.Values)
					{
						if (p.fbId == fbId)
						{
							player = p;
						}
					}
				}
				if (player == null)
				{
					player = PlayerById(Int(form["onlineId" + i]));
				}
				if (player != null)
				{
					reply.Append("&ID" + i + "=" + player.id + "&HAT" + i + "=" + player.hat + "&COL" + i + "=" + player.color + "&VAL" + i + "=" + player.value);
				}
			}
			return reply.ToString();
		}

		private static string GetGhost(NameValueCollection form)
		{
			int world = Track(form) / 100;
			Player player = PlayerById(Int(form["playerId"]));
			if (player == null)
			{
				return "SUCCESS=0";
			}
			StringBuilder reply = new StringBuilder("SUCCESS=1");
			for (int t = 1; t <= tracksPerWorld; t++)
			{
				Entry entry = BoardOf(world * 100 + t).Find(e => e.player == player);
				if (entry != null)
				{
					reply.Append("&TRACK=" + t + "&NAME=" + Clean(entry.name) + "&TIME=" + entry.time + "&GHOST=" + Clean(entry.ghost));
				}
			}
			return reply.ToString();
		}

		private static string SaveFile()
		{
			string folder = Environment.GetEnvironmentVariable("SCORE_SERVER_DATA");
			return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "scores.json");
		}

		private static void Load()
		{
			string file = SaveFile();
			if (file == null || !File.Exists(file))
			{
				return;
			}
			Saved saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(file), saveOptions);
			players = saved.players;
			boards = saved.boards;
			foreach (Player player in players.Values)
			{
				nextId = Math.Max(nextId, player.id + 1);
			}
			foreach (List<Entry> board in boards.Values)
			{
				board.ForEach(e => nextOrder = Math.Max(nextOrder, e.order + 1));
			}
		}

		private static void Save()
		{
			string file = SaveFile();
			if (file != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, JsonSerializer.Serialize(new Saved { players = players, boards = boards }, saveOptions));
			}
		}

		private static Player PlayerOf(string device)
		{
			Player player;
			if (!players.TryGetValue(device, out player))
			{
				player = new Player { id = nextId++, device = device };
				players[device] = player;
			}
			return player;
		}

		private static Player PlayerById(int id)
		{
			foreach (Player player in players.Values)
			{
				if (player.id == id)
				{
					return player;
				}
			}
			return null;
		}

		private static List<Entry> BoardOf(int track)
		{
			List<Entry> board;
			if (!boards.TryGetValue(track, out board))
			{
				board = new List<Entry>();
				boards[track] = board;
			}
			return board;
		}

		private static int Track(NameValueCollection form)
		{
			return Int(form["track"]);
		}

		private static string Device(NameValueCollection form)
		{
			return form["id"] ?? string.Empty;
		}

		private static int Int(string s)
		{
			int value;
			return int.TryParse(s, out value) ? value : 0;
		}

		// The reply is split on '&', so a name may not carry one.
		private static string Clean(string s)
		{
			return s.Replace("&", string.Empty);
		}

		private static string Md5(string input)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		}
	}
}
