// Stand-in for the game's PHP server: its database (accounts, layouts, in-game messages) kept in memory,
// with the uploaded files in a data folder. Every member takes the lock, so requests may come at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public class ServerStore
{
	public sealed record Account(int Id, string Key, string DeviceId, string FacebookId, string UserData, string Registered, string LastUpdated);
	public sealed record Layout(int Id, string Name, string UserId, string Version, int Votes, string Registered, string LastUpdated, long LastUpdatedOrder);
	public sealed record Message(int Id, int Type, string Value, string Text);

	private readonly object m_lock = new object();
	private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
	private readonly Dictionary<int, Layout> m_layouts = new Dictionary<int, Layout>();
	private readonly HashSet<string> m_tempUploads = new HashSet<string>();
	private readonly Dictionary<int, HashSet<string>> m_delivered = new Dictionary<int, HashSet<string>>();
	private int m_nextAccountId = 1;
	private int m_nextLayoutId = 1;
	private long m_updateOrder;

	public string DataDir { get; }
	public IReadOnlyList<Message> Messages { get; }
	public string NagUrl { get; }
	public bool UrlForwardingShop { get; }
	public bool DisableBetaBuilds { get; }

	public ServerStore(string a_dataDir, IEnumerable<Message> a_messages, string a_nagUrl, bool a_urlForwardingShop, bool a_disableBetaBuilds)
	{
		DataDir = Path.GetFullPath(a_dataDir);
		Messages = a_messages.ToList();
		NagUrl = a_nagUrl ?? string.Empty;
		UrlForwardingShop = a_urlForwardingShop;
		DisableBetaBuilds = a_disableBetaBuilds;
		Directory.CreateDirectory(TempFolder);
		Directory.CreateDirectory(Path.Combine(DataDir, "layouts"));
	}

	public string TempFolder => Path.Combine(DataDir, "tmp");

	public string LayoutFolder(int a_id) => Path.Combine(DataDir, "layouts", a_id.ToString(CultureInfo.InvariantCulture));

	private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

	// Accounts, keyed by the id the game sends (device id or facebook id)

	public IReadOnlyList<Account> Accounts { get { lock (m_lock) return m_accounts.Values.OrderBy(a => a.Id).ToList(); } }

	public Account FindAccount(string a_key)
	{
		lock (m_lock) return m_accounts.TryGetValue(a_key ?? string.Empty, out Account account) ? account : null;
	}

	public Account CreateAccount(string a_key, string a_deviceId, string a_facebookId, string a_userData)
	{
		lock (m_lock)
		{
			if (m_accounts.TryGetValue(a_key, out Account existing)) return existing;
			string now = Now();
			Account account = new Account(m_nextAccountId++, a_key, a_deviceId, a_facebookId ?? string.Empty, a_userData, now, now);
			m_accounts[a_key] = account;
			return account;
		}
	}

	public Account UpdateUserData(string a_key, string a_userData)
	{
		lock (m_lock)
		{
			if (!m_accounts.TryGetValue(a_key ?? string.Empty, out Account account)) return null;
			account = account with { UserData = a_userData, LastUpdated = Now() };
			m_accounts[a_key] = account;
			return account;
		}
	}

	// Temporary uploads (layout_upload.php), moved into a layout's folder by create/update

	public string SaveTempUpload(string a_name, byte[] a_bytes)
	{
		string name = Path.GetFileName(a_name ?? string.Empty);
		if (name.Length == 0) return null;
		lock (m_lock)
		{
			File.WriteAllBytes(Path.Combine(TempFolder, name), a_bytes);
			m_tempUploads.Add(name);
			return name;
		}
	}

	// Moves the temp level file and its screenshot (same base name, .png) into the layout's folder as ID.twb / ID.png.
	private bool MoveTempFiles(string a_tmpFilename, int a_id)
	{
		string name = Path.GetFileName(a_tmpFilename ?? string.Empty);
		if (name.Length == 0 || !m_tempUploads.Contains(name)) return false;
		string folder = LayoutFolder(a_id);
		Directory.CreateDirectory(folder);
		string screenshot = Path.ChangeExtension(name, ".png");
		if (screenshot != name && m_tempUploads.Remove(screenshot))
			File.Move(Path.Combine(TempFolder, screenshot), Path.Combine(folder, a_id + ".png"), true);
		m_tempUploads.Remove(name);
		File.Move(Path.Combine(TempFolder, name), Path.Combine(folder, a_id + Path.GetExtension(name)), true);
		return true;
	}

	// Layouts

	public IReadOnlyList<Layout> Layouts { get { lock (m_lock) return m_layouts.Values.OrderBy(l => l.Id).ToList(); } }

	public Layout GetLayout(int a_id)
	{
		lock (m_lock) return m_layouts.TryGetValue(a_id, out Layout layout) ? layout : null;
	}

	public Layout CreateLayout(string a_tmpFilename, string a_name, string a_userId, string a_version)
	{
		lock (m_lock)
		{
			int id = m_nextLayoutId;
			if (!MoveTempFiles(a_tmpFilename, id)) return null;
			m_nextLayoutId++;
			string now = Now();
			Layout layout = new Layout(id, a_name, a_userId, a_version, 0, now, now, ++m_updateOrder);
			m_layouts[id] = layout;
			return layout;
		}
	}

	public Layout UpdateLayout(int a_id, string a_tmpFilename, string a_name)
	{
		lock (m_lock)
		{
			if (!m_layouts.TryGetValue(a_id, out Layout layout)) return null;
			MoveTempFiles(a_tmpFilename, a_id);
			layout = layout with { Name = a_name, LastUpdated = Now(), LastUpdatedOrder = ++m_updateOrder };
			m_layouts[a_id] = layout;
			return layout;
		}
	}

	public bool DeleteLayout(int a_id, string a_userId)
	{
		lock (m_lock)
		{
			if (!m_layouts.TryGetValue(a_id, out Layout layout) || layout.UserId != a_userId) return false;
			m_layouts.Remove(a_id);
			if (Directory.Exists(LayoutFolder(a_id))) Directory.Delete(LayoutFolder(a_id), true);
			return true;
		}
	}

	public Layout Vote(int a_id, int a_vote)
	{
		lock (m_lock)
		{
			if (!m_layouts.TryGetValue(a_id, out Layout layout)) return null;
			layout = layout with { Votes = layout.Votes + a_vote };
			m_layouts[a_id] = layout;
			return layout;
		}
	}

	// a_listingStatus "votes": most voted first, otherwise newest first.
	public List<Layout> SearchLayouts(string a_searchStr, string a_listingStatus, int a_limit)
	{
		lock (m_lock)
		{
			IEnumerable<Layout> found = m_layouts.Values.Where(l => (l.Name ?? string.Empty).Contains(a_searchStr ?? string.Empty, StringComparison.OrdinalIgnoreCase));
			found = a_listingStatus == "votes"
				? found.OrderByDescending(l => l.Votes).ThenByDescending(l => l.LastUpdatedOrder)
				: found.OrderByDescending(l => l.LastUpdatedOrder);
			return found.Take(Math.Max(0, a_limit)).ToList();
		}
	}

	// In-game messages, each given once to each user

	public List<Message> TakeUndeliveredMessages(string a_userId)
	{
		lock (m_lock)
		{
			List<Message> result = new List<Message>();
			foreach (Message message in Messages)
			{
				if (!m_delivered.TryGetValue(message.Id, out HashSet<string> users)) m_delivered[message.Id] = users = new HashSet<string>();
				if (users.Add(a_userId ?? string.Empty)) result.Add(message);
			}
			return result;
		}
	}
}
