// Stand-in for the game's PHP server: the scripts under /townbuilder.example/ that ConstantObj and ServerData
// call (accounts, uploads, layouts, in-game messages, server data), answered from the ServerStore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public static class GameServerApp
{
	private const string Root = "/townbuilder.example";

	public static WebApplication Build(string[] args)
	{
		string dataDir = Path.Combine(Path.GetTempPath(), "townbuilder-server", Guid.NewGuid().ToString("N"));
		List<ServerStore.Message> messages = new List<ServerStore.Message>();
		string nagUrl = string.Empty;
		bool shop = false, disableBeta = false;
		List<string> rest = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data": dataDir = args[++i]; break;
				case "--nag-url": nagUrl = args[++i]; break;
				case "--url-forwarding": shop = args[++i] == "shop"; break;
				case "--disable-beta-builds": disableBeta = true; break;
				case "--message":
					string[] parts = args[++i].Split(':', 3);
					if (parts.Length < 3) throw new ArgumentException("--message wants TYPE:VALUE:TEXT, got " + args[i]);
					messages.Add(new ServerStore.Message(messages.Count + 1, int.Parse(parts[0], CultureInfo.InvariantCulture), parts[1], parts[2]));
					break;
				default: rest.Add(args[i]); break;
			}
		}

		WebApplicationBuilder builder = WebApplication.CreateBuilder(rest.ToArray());
		int urlsIndex = rest.IndexOf("--urls");
		if (urlsIndex >= 0 && urlsIndex + 1 < rest.Count) builder.WebHost.UseUrls(rest[urlsIndex + 1]);
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		builder.Services.AddSingleton(new ServerStore(dataDir, messages, nagUrl, shop, disableBeta));

		WebApplication app = builder.Build();

		app.MapGet("/", () => Results.Text("Town builder game server stand-in"));

		app.MapPost(Root + "/scripts/user_func.php", async (HttpRequest req, ServerStore store) =>
		{
			IFormCollection f = await req.ReadFormAsync();
			string key = f["id"].ToString();
			ServerStore.Account account;
			switch (f["status"].ToString())
			{
				case "check":
					account = store.FindAccount(key);
					return Text(account == null ? string.Empty : account.Id.ToString(CultureInfo.InvariantCulture));
				case "create":
					account = store.CreateAccount(key, f["device_id"].ToString(), f["facebook_id"].ToString(), f["user_data"].ToString());
					return Text(account.Id.ToString(CultureInfo.InvariantCulture));
				case "load":
					account = store.FindAccount(key);
					if (account == null) return Text("{\"account\":{\"data\":[]}}");
					string userData = string.IsNullOrWhiteSpace(account.UserData) ? "[]" : account.UserData;
					return Text("{\"account\":{\"data\":[{\"id\":" + Q(account.Id.ToString(CultureInfo.InvariantCulture))
						+ ",\"username\":\"\",\"register_timestamp\":" + Q(account.Registered)
						+ ",\"last_updated_timestamp\":" + Q(account.LastUpdated) + ",\"facebook_id\":" + Q(account.FacebookId)
						+ ",\"disabled\":\"0\",\"device_id\":" + Q(account.DeviceId) + ",\"user_data\":" + userData + "}]}}");
				case "update_user_data":
					account = store.UpdateUserData(key, f["user_data"].ToString());
					return Text(account == null ? string.Empty : account.Id.ToString(CultureInfo.InvariantCulture));
			}
			return Text(string.Empty);
		});

		app.MapPost(Root + "/scripts/layout_upload.php", async (HttpRequest req, ServerStore store) =>
		{
			IFormCollection f = await req.ReadFormAsync();
			IFormFile file = f.Files["fileUpload"];
			if (file == null) return Text(string.Empty);
			using MemoryStream bytes = new MemoryStream();
			await file.CopyToAsync(bytes);
			return Text(store.SaveTempUpload(req.Query["RemoteFile"].ToString(), bytes.ToArray()) ?? string.Empty);
		});

		app.MapPost(Root + "/scripts/layout_func.php", async (HttpRequest req, ServerStore store) =>
		{
			IFormCollection f = await req.ReadFormAsync();
			int.TryParse(f["id"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id);
			ServerStore.Layout layout;
			switch (f["status"].ToString())
			{
				case "check":
					return Text(store.GetLayout(id) == null ? string.Empty : id.ToString(CultureInfo.InvariantCulture));
				case "create":
					layout = store.CreateLayout(f["tmp_filename"].ToString(), f["name"].ToString(), f["user_id"].ToString(), f["version"].ToString());
					return Text(layout == null ? string.Empty : layout.Id.ToString(CultureInfo.InvariantCulture));
				case "update":
					layout = store.UpdateLayout(id, f["tmp_filename"].ToString(), f["name"].ToString());
					return Text(layout == null ? string.Empty : layout.Id.ToString(CultureInfo.InvariantCulture));
				case "delete":
					return Text(store.DeleteLayout(id, f["user_id"].ToString()) ? id.ToString(CultureInfo.InvariantCulture) : string.Empty);
				case "vote":
					int.TryParse(f["vote"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int vote);
					layout = store.Vote(id, vote);
					return Text(layout == null ? string.Empty : layout.Votes.ToString(CultureInfo.InvariantCulture));
				case "search":
					if (!int.TryParse(f["listing_limit"].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int limit)) limit = 100;
					List<ServerStore.Layout> found = store.SearchLayouts(f["search_str"].ToString(), f["listing_status"].ToString(), limit);
					StringBuilder s = new StringBuilder("{\"data\":{\"layouts\":[{\"count\":" + Q(found.Count.ToString(CultureInfo.InvariantCulture)));
					for (int i = 0; i < found.Count; i++)
					{
						ServerStore.Layout l = found[i];
						s.Append(",\"layout" + i + "\":[{\"id\":" + Q(l.Id.ToString(CultureInfo.InvariantCulture)) + ",\"user_id\":" + Q(l.UserId)
							+ ",\"registered\":" + Q(l.Registered) + ",\"last_updated\":" + Q(l.LastUpdated)
							+ ",\"file_dir\":" + Q(Host(req) + Root + "/layouts/" + l.Id + "/") + ",\"name\":" + Q(l.Name)
							+ ",\"version\":" + Q(l.Version) + ",\"votes\":" + Q(l.Votes.ToString(CultureInfo.InvariantCulture)) + "}]");
					}
					return Text(s.Append("}]}}").ToString());
			}
			return Text(string.Empty);
		});

		app.MapPost(Root + "/scripts/ingame_notification_func.php", async (HttpRequest req, ServerStore store) =>
		{
			IFormCollection f = await req.ReadFormAsync();
			if (f["status"].ToString() != "get_all_notifications") return Text(string.Empty);
			List<ServerStore.Message> messages = store.TakeUndeliveredMessages(f["user_id"].ToString());
			if (messages.Count == 0) return Text(string.Empty);
			IEnumerable<string> items = messages.Select((m, i) => "\"message" + i + "\":[" + Q(m.Type.ToString(CultureInfo.InvariantCulture))
				+ "," + Q(m.Text) + "," + Q(m.Value) + "," + Q(m.Id.ToString(CultureInfo.InvariantCulture)) + "]");
			return Text("{\"messages\":{" + string.Join(",", items) + "}}");
		});

		app.MapGet(Root + "/scripts/server_data.php", (HttpRequest req, ServerStore store) =>
			Text("{\"android_enable_nag_screen\":" + Q(store.NagUrl.Length > 0 ? "1" : "0")
				+ ",\"android_nag_screen_url\":" + Q(store.NagUrl)
				+ ",\"android_nag_screen_image\":" + Q(Host(req) + Root + "/nag.png")
				+ ",\"ingame_url_forwarding\":" + Q(store.UrlForwardingShop ? "1" : "0")
				+ ",\"disable_beta_builds\":" + Q(store.DisableBetaBuilds ? "1" : "0") + "}"));

		app.MapGet(Root + "/nag.png", () => Results.File(Path.Combine(AppContext.BaseDirectory, "nag.png"), "image/png"));

		app.MapGet(Root + "/layouts/{id:int}/{file}", (int id, string file, ServerStore store) =>
		{
			string path = Path.Combine(store.LayoutFolder(id), Path.GetFileName(file));
			if (store.GetLayout(id) == null || !File.Exists(path)) return Results.NotFound();
			return Results.File(File.ReadAllBytes(path), path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream");
		});

		return app;
	}

	private static IResult Text(string a_text) => Results.Text(a_text, "text/plain", Encoding.UTF8);

	private static string Q(string a_value) => JsonSerializer.Serialize(a_value ?? string.Empty);

	private static string Host(HttpRequest a_req) => a_req.Scheme + "://" + a_req.Host;
}
