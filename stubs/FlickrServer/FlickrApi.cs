// Stand-in for Flickr: the REST methods, the sign-in pages with their frobs and tokens, and the generated images and video.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace FlickrReplacement
{
    sealed class FlickrError : Exception { public readonly int Code; public FlickrError(int code, string msg) : base(msg) { Code = code; } }

    sealed class FlickrApi
    {
        sealed class Frob { public string Key, Nsid, Perms, Token; public DateTime Expires; }

        readonly FlickrData d;
        readonly object gate = new();
        readonly Dictionary<string, Frob> frobs = new();
        readonly Dictionary<string, (string Nsid, string Perms)> tokens = new();
        long serial = 72157600000000000;

        public FlickrApi(FlickrData data) { d = data; }

        static FlickrError Err(int code, string msg) => new(code, msg);
        static string Get(Dictionary<string, string> q, string n) => q.TryGetValue(n, out var v) ? v : null;
        static int Int(Dictionary<string, string> q, string n, int dflt) => int.TryParse(Get(q, n), out var v) ? v : dflt;
        static long Unix(DateTime t) => new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeSeconds();
        static XAttribute[] Attrs(params (string, object)[] a) => a.Select(x => new XAttribute(x.Item1, x.Item2 ?? "")).ToArray();

        public static string Sign(string secret, Dictionary<string, string> q) =>
            Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(secret + string.Concat(
                q.Where(p => p.Key != "api_sig").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + p.Value)))));

        (string Secret, string Callback) CheckKey(Dictionary<string, string> q, bool needSig)
        {
            var k = Get(q, "api_key");
            if (k == null || !d.Keys.TryGetValue(k, out var key)) throw Err(100, "Invalid API Key (Key not found)");
            var sig = Get(q, "api_sig");
            if ((sig != null || needSig) && sig != Sign(key.Secret, q)) throw Err(96, "Invalid signature");
            return key;
        }

        Member User(Dictionary<string, string> q) => d.Member(Get(q, "user_id") ?? "") ?? throw Err(1, "User not found");
        Photo PhotoOf(Dictionary<string, string> q) => d.PhotoById.GetValueOrDefault(Get(q, "photo_id") ?? "") ?? throw Err(1, "Photo not found");
        PhotoSet SetOf(Dictionary<string, string> q) => d.Sets.FirstOrDefault(s => s.Id == Get(q, "photoset_id")) ?? throw Err(1, "Photoset not found");

        public string Rest(Dictionary<string, string> q)
        {
            XElement body;
            try
            {
                var method = Get(q, "method") ?? "";
                // Apart from getFrob and getToken, an unsigned call is accepted here even when it
                // carries an auth_token, whereas Flickr's token auth required api_sig on every
                // call with a token.
                CheckKey(q, method is "flickr.auth.getFrob" or "flickr.auth.getToken");
                string token = Get(q, "auth_token");
                (string Nsid, string Perms) auth = default;
                if (token != null) lock (gate) if (!tokens.TryGetValue(token, out auth)) throw Err(98, "Invalid auth token");
                body = method switch
                {
                    "flickr.interestingness.getList" => PhotoList("photos", q,
                        (Get(q, "date") ?? d.Interesting.Keys.LastOrDefault() ?? "") is var day && d.Interesting.TryGetValue(day, out var ids) ? ids.Select(i => d.PhotoById[i]) : []),
                    "flickr.people.findByUsername" => d.Members.FirstOrDefault(m => string.Equals(m.Username, Get(q, "username")?.Trim(), StringComparison.OrdinalIgnoreCase)) is Member m
                        ? new XElement("user", Attrs(("id", m.Nsid), ("nsid", m.Nsid)), new XElement("username", m.Username))
                        : throw Err(1, "User not found"),
                    "flickr.people.getInfo" => Person(User(q)),
                    "flickr.photosets.getList" => SetList(q, User(q)),
                    "flickr.photosets.getInfo" => SetEl("photoset", SetOf(q), true),
                    "flickr.photosets.getPhotos" => SetPhotos(q, SetOf(q)),
                    "flickr.photos.search" => Search(q),
                    "flickr.favorites.getPublicList" => Faves(q, User(q).Nsid),
                    "flickr.contacts.getList" => Contacts(q, token == null ? throw Err(99, "Insufficient permissions") : auth.Nsid),
                    "flickr.photos.getSizes" => Sizes(PhotoOf(q)),
                    "flickr.photos.getInfo" => Info(PhotoOf(q)),
                    "flickr.auth.getFrob" => new XElement("frob", NewFrob(Get(q, "api_key"), null, null)),
                    "flickr.auth.getToken" => GetToken(q),
                    "flickr.auth.checkToken" => token == null ? throw Err(98, "Invalid auth token") : AuthEl(token, auth),
                    _ => throw Err(112, $"Method \"{method}\" not found")
                };
            }
            catch (FlickrError e)
            {
                return Decl + new XElement("rsp", Attrs(("stat", "fail")), new XElement("err", Attrs(("code", e.Code), ("msg", e.Message)))).ToString(SaveOptions.DisableFormatting);
            }
            return Decl + new XElement("rsp", Attrs(("stat", "ok")), body).ToString(SaveOptions.DisableFormatting);
        }

        const string Decl = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";

        // Takes one page of the list: per_page (default dflt, at most max) and page (from 1); pages = ceil(total / perpage).
        static (List<T> Items, XAttribute[] Attrs) Page<T>(Dictionary<string, string> q, IEnumerable<T> all, int dflt, int max)
        {
            var list = all.ToList();
            int per = Int(q, "per_page", dflt), page = Math.Max(1, Int(q, "page", 1));
            per = per < 1 ? dflt : Math.Min(per, max);
            return (list.Skip((page - 1) * per).Take(per).ToList(),
                Attrs(("page", page), ("pages", (list.Count + per - 1) / per), ("perpage", per), ("total", list.Count)));
        }

        XElement PhotoList(string name, Dictionary<string, string> q, IEnumerable<Photo> all, PhotoSet set = null)
        {
            var (items, attrs) = Page(q, all, 100, 500);
            var extras = new HashSet<string>((Get(q, "extras") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            var head = set == null ? [] : Attrs(("id", set.Id), ("primary", set.Primary), ("owner", set.Owner), ("ownername", d.Member(set.Owner)?.Username), ("per_page", attrs[2].Value));
            return new XElement(name, head, attrs, items.Select(p => PhotoEl(p, extras, set)));
        }

        XElement PhotoEl(Photo p, HashSet<string> ex, PhotoSet set)
        {
            // Every photo is marked public and neither friend nor family whatever the data says,
            // whereas Flickr gives each photo its own visibility.
            var e = new XElement("photo", Attrs(("id", p.Id), ("owner", p.Owner), ("secret", p.Secret), ("server", p.Server), ("farm", p.Farm),
                ("title", p.Title), ("ispublic", 1), ("isfriend", 0), ("isfamily", 0)));
            if (set != null) e.SetAttributeValue("isprimary", set.Primary == p.Id ? 1 : 0);
            var m = d.Member(p.Owner);
            if (ex.Contains("description")) e.Add(new XElement("description", p.Description));
            if (ex.Contains("date_upload")) e.SetAttributeValue("dateupload", Unix(p.Uploaded));
            if (ex.Contains("date_taken")) e.Add(Attrs(("datetaken", p.Taken.ToString("yyyy-MM-dd HH:mm:ss")), ("datetakengranularity", 0)));
            if (ex.Contains("owner_name")) e.SetAttributeValue("ownername", m?.Username);
            if (ex.Contains("icon_server")) e.SetAttributeValue("iconserver", m?.IconServer);
            if (ex.Contains("icon_server") || ex.Contains("icon_farm")) e.SetAttributeValue("iconfarm", m?.IconFarm);
            if (ex.Contains("original_format")) e.Add(Attrs(("originalsecret", p.OSecret), ("originalformat", p.OFormat)));
            if (ex.Contains("views")) e.SetAttributeValue("views", p.Views);
            if (ex.Contains("media")) e.Add(Attrs(("media", p.Media), ("media_status", "ready")));
            return e;
        }

        XElement Person(Member m) => new("person", Attrs(("id", m.Nsid), ("nsid", m.Nsid), ("ispro", m.IsPro), ("iconserver", m.IconServer), ("iconfarm", m.IconFarm), ("path_alias", m.PathAlias)),
            new XElement("username", m.Username), new XElement("realname", m.Realname), new XElement("location", m.Location),
            new XElement("photosurl", $"http://www.flickr.com/photos/{(m.PathAlias == "" ? m.Nsid : m.PathAlias)}/"),
            new XElement("photos", new XElement("count", d.Photos.Count(p => p.Owner == m.Nsid))));

        XElement SetEl(string name, PhotoSet s, bool withOwner)
        {
            var p = d.PhotoById[s.Primary];
            return new XElement(name, Attrs(("id", s.Id)), withOwner ? Attrs(("owner", s.Owner)) : null,
                Attrs(("primary", s.Primary), ("secret", p.Secret), ("server", p.Server), ("farm", p.Farm), ("photos", s.Photos.Count)),
                new XElement("title", s.Title), new XElement("description", s.Description));
        }

        XElement SetList(Dictionary<string, string> q, Member m)
        {
            var all = d.Sets.Where(s => s.Owner == m.Nsid).ToList();
            var (items, attrs) = Page(q, all, q.ContainsKey("per_page") ? 500 : Math.Max(1, all.Count), Math.Max(500, all.Count));
            return new XElement("photosets", attrs, items.Select(s => SetEl("photoset", s, false)));
        }

        XElement Faves(Dictionary<string, string> q, string nsid) => PhotoList("photos", q, d.Faves.Where(f => f.Member == nsid).Select(f => d.PhotoById[f.Photo]));

        XElement SetPhotos(Dictionary<string, string> q, PhotoSet s) => PhotoList("photoset", q, s.Photos.Select(i => d.PhotoById[i]), s);

        // text: every word must be in the title, description or tags; sort: date-posted-desc (default), interestingness-desc, relevance.
        XElement Search(Dictionary<string, string> q)
        {
            var uid = Get(q, "user_id");
            if (uid != null) User(q);
            var words = (Get(q, "text") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            static bool Has(string s, string w) => s.Contains(w, StringComparison.OrdinalIgnoreCase);
            var found = d.Photos.Where(p => (uid == null || p.Owner == uid) && words.All(w => Has(p.Title, w) || Has(p.Description, w) || Has(p.Tags, w)))
                .OrderByDescending(p => p.Uploaded);
            var sorted = Get(q, "sort") switch
            {
                "interestingness-desc" => found.OrderByDescending(p => p.Views),
                "relevance" => found.OrderByDescending(p => words.Sum(w => (Has(p.Title, w) ? 4 : 0) + (Has(p.Tags, w) ? 2 : 0) + (Has(p.Description, w) ? 1 : 0))),
                _ => found
            };
            return PhotoList("photos", q, sorted);
        }

        XElement Contacts(Dictionary<string, string> q, string nsid)
        {
            var (items, attrs) = Page(q, d.Contacts.Where(c => c.Member == nsid).Select(c => d.Member(c.Photo)), 1000, 1000);
            // Each contact is sent as a friend, not family and not ignored, as fixed values,
            // whereas Flickr reports each contact's own relation.
            return new XElement("contacts", attrs, items.Select(m => new XElement("contact", Attrs(("nsid", m.Nsid), ("username", m.Username),
                ("iconserver", m.IconServer), ("iconfarm", m.IconFarm), ("ignored", 0), ("realname", m.Realname), ("friend", 1), ("family", 0),
                ("path_alias", m.PathAlias), ("location", m.Location)))));
        }

        static readonly (string Label, char Size, string Suffix, string Url)[] SizeList =
            [("Square", 's', "_s", "sq"), ("Thumbnail", 't', "_t", "t"), ("Small", 'm', "_m", "s"), ("Medium", '-', "", "m"), ("Large", 'b', "_b", "l"), ("Original", 'o', "_o", "o")];

        static (int W, int H) Dim(Photo p, char size)
        {
            if (size == 's') return (75, 75);
            int limit = size switch { 't' => 100, 'm' => 240, '-' => 500, 'b' => 1024, _ => int.MaxValue }, big = Math.Max(p.Width, p.Height);
            return big <= limit ? (p.Width, p.Height) : ((int)Math.Round(p.Width * (double)limit / big), (int)Math.Round(p.Height * (double)limit / big));
        }

        static string VideoUrl(Photo p) => $"http://www.flickr.com/photos/{p.Owner}/{p.Id}/play/site/{p.Secret}/";

        XElement Sizes(Photo p)
        {
            // canblog, canprint and candownload are fixed at 0, 0 and 1 for every photo, whereas
            // Flickr sets them from the owner's settings.
            var e = new XElement("sizes", Attrs(("canblog", 0), ("canprint", 0), ("candownload", 1)), SizeList.Select(s =>
            {
                var (w, h) = Dim(p, s.Size);
                var src = s.Size == 'o' ? $"http://farm{p.Farm}.static.flickr.com/{p.Server}/{p.Id}_{p.OSecret}_o.{p.OFormat}"
                                        : $"http://farm{p.Farm}.static.flickr.com/{p.Server}/{p.Id}_{p.Secret}{s.Suffix}.jpg";
                return new XElement("size", Attrs(("label", s.Label), ("width", w), ("height", h), ("source", src),
                    ("url", $"http://www.flickr.com/photos/{p.Owner}/{p.Id}/sizes/{s.Url}/"), ("media", "photo")));
            }));
            if (p.Media == "video")
                e.Add(new XElement("size", Attrs(("label", "Site MP4"), ("width", 640), ("height", 360), ("source", VideoUrl(p)),
                    ("url", $"http://www.flickr.com/photos/{p.Owner}/{p.Id}/"), ("media", "video"))));
            return e;
        }

        XElement Info(Photo p)
        {
            var m = d.Member(p.Owner);
            return new XElement("photo", Attrs(("id", p.Id), ("secret", p.Secret), ("server", p.Server), ("farm", p.Farm), ("dateuploaded", Unix(p.Uploaded)),
                    ("originalsecret", p.OSecret), ("originalformat", p.OFormat), ("views", p.Views), ("media", p.Media)),
                new XElement("owner", Attrs(("nsid", p.Owner), ("username", m?.Username), ("realname", m?.Realname), ("location", m?.Location),
                    ("iconserver", m?.IconServer), ("iconfarm", m?.IconFarm), ("path_alias", m?.PathAlias))),
                new XElement("title", p.Title), new XElement("description", p.Description),
                new XElement("dates", Attrs(("posted", Unix(p.Uploaded)), ("taken", p.Taken.ToString("yyyy-MM-dd HH:mm:ss")))),
                new XElement("tags", p.Tags.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(t => new XElement("tag", t))));
        }

        // Frobs live an hour; one the signed-in member has granted gives a token (the same one each time it is asked).
        string NewFrob(string key, string nsid, string perms)
        {
            lock (gate)
            {
                var id = NewId();
                frobs[id] = new Frob { Key = key, Nsid = nsid, Perms = perms, Expires = DateTime.UtcNow.AddHours(1) };
                return id;
            }
        }

        string NewId() => ++serial + "-" + RandomNumberGenerator.GetHexString(16, true);

        Frob LiveFrob(Dictionary<string, string> q) =>
            frobs.TryGetValue(Get(q, "frob") ?? "", out var f) && f.Key == Get(q, "api_key") && f.Expires > DateTime.UtcNow ? f : throw Err(108, "Invalid frob");

        XElement GetToken(Dictionary<string, string> q)
        {
            lock (gate)
            {
                var f = LiveFrob(q);
                if (f.Nsid == null) throw Err(108, "Invalid frob");
                if (f.Token == null) tokens[f.Token = NewId()] = (f.Nsid, f.Perms);
                return AuthEl(f.Token, tokens[f.Token]);
            }
        }

        XElement AuthEl(string token, (string Nsid, string Perms) a)
        {
            var m = d.Member(a.Nsid);
            return new XElement("auth", new XElement("token", token), new XElement("perms", a.Perms),
                new XElement("user", Attrs(("nsid", m.Nsid), ("username", m.Username), ("fullname", m.Realname))));
        }

        // The sign-in page: the data's signed-in member grants the asked perms, to the given frob or to a new one sent to the key's callback.
        public (int Status, string Type, byte[] Body, string Location) SignIn(Dictionary<string, string> q)
        {
            static (int, string, byte[], string) Page(string title, string text) =>
                (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes($"<html><head><title>{title}</title></head><body><h1>{title}</h1><p>{text}</p></body></html>"), null);
            try
            {
                var key = CheckKey(q, true);
                // No one signs in and no one is asked: the data's SignedIn member at once grants
                // whatever perms the request names, whereas Flickr shows its sign-in and consent
                // pages first.
                var m = d.Member(d.SignedIn);
                var perms = Get(q, "perms") ?? "read";
                if (string.IsNullOrEmpty(Get(q, "frob")))
                {
                    var frob = NewFrob(Get(q, "api_key"), m.Nsid, perms);
                    return (302, "text/html; charset=utf-8", [], key.Callback + (key.Callback.Contains('?') ? "&" : "?") + "frob=" + frob);
                }
                lock (gate)
                {
                    var f = LiveFrob(q);
                    (f.Nsid, f.Perms) = (m.Nsid, perms);
                }
                return Page("Success", System.Security.SecurityElement.Escape($"{m.Username} has given this application {perms} permission. You can close this window."));
            }
            catch (FlickrError e)
            {
                return Page("Error " + e.Code, System.Security.SecurityElement.Escape(e.Message));
            }
        }

        // Images of every size of a known photo, buddy icons and the default icon, and a video's stream; null when unknown.
        public (string Type, byte[] Bytes)? Media(string host, string path)
        {
            Match x;
            if (host == "www.flickr.com" && path == "/images/buddyicon.jpg") return ("image/png", Png(48, 48, "buddyicon"));
            if (host == "www.flickr.com" && (x = Regex.Match(path, @"^/photos/([^/]+)/(\d+)/play/site/(\w+)/?$")).Success)
                return d.PhotoById.GetValueOrDefault(x.Groups[2].Value) is { Media: "video" } v && v.Owner == x.Groups[1].Value && v.Secret == x.Groups[3].Value
                    ? ("video/mp4", Mp4(v.Id)) : null;
            var farm = Regex.Match(host, @"^farm(\d+)\.static\.flickr\.com$");
            if (!farm.Success) return null;
            if ((x = Regex.Match(path, @"^/(\d+)/buddyicons/([^/]+)\.jpg$")).Success)
                return d.Member(x.Groups[2].Value) is Member m && m.IconServer != "0" && m.IconServer == x.Groups[1].Value && m.IconFarm == farm.Groups[1].Value
                    ? ("image/png", Png(48, 48, m.Nsid)) : null;
            if (!(x = Regex.Match(path, @"^/(\d+)/(\d+)_(\w+?)(?:_([stmbo]))?\.(\w+)$")).Success) return null;
            var p = d.PhotoById.GetValueOrDefault(x.Groups[2].Value);
            char size = x.Groups[4].Success ? x.Groups[4].Value[0] : '-';
            bool ok = p != null && p.Server == x.Groups[1].Value && p.Farm == farm.Groups[1].Value && (size == 'o'
                ? p.OSecret == x.Groups[3].Value && p.OFormat == x.Groups[5].Value
                : p.Secret == x.Groups[3].Value && x.Groups[5].Value == "jpg");
            if (!ok) return null;
            var (w, h) = Dim(p, size);
            // Every image, whatever its size letter or extension, is a one-colour PNG sent as
            // image/png, whereas Flickr serves the photo itself as JPEG or in its original format.
            return ("image/png", Png(w, h, p.Id));
        }

        // A one-colour PNG of the given size (1 bit a pixel, one palette entry coloured from the seed).
        static byte[] Png(int w, int h, string seed)
        {
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(new byte[(1 + (w + 7) / 8) * h]);
            var o = new MemoryStream();
            o.Write([137, 80, 78, 71, 13, 10, 26, 10]);
            Chunk(o, "IHDR", [.. BE(w), .. BE(h), 1, 3, 0, 0, 0]);
            Chunk(o, "PLTE", MD5.HashData(Encoding.UTF8.GetBytes(seed))[..3]);
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", []);
            return o.ToArray();
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            byte[] td = [.. Encoding.ASCII.GetBytes(type), .. data];
            uint c = 0xFFFFFFFF;
            foreach (var b in td) { c ^= b; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (0u - (c & 1))); }
            o.Write(BE(data.Length)); o.Write(td); o.Write(BE((int)~c));
        }

        static byte[] BE(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

        // A small MP4: an ftyp box and an mdat box holding the photo id.
        static byte[] Mp4(string id)
        {
            var data = Encoding.ASCII.GetBytes("video " + id);
            // Unlike a real video stream, this has no moov box and no media samples, so a player
            // has nothing to decode.
            return [.. BE(24), .. "ftypmp42"u8.ToArray(), .. BE(0), .. "mp42isom"u8.ToArray(), .. BE(8 + data.Length), .. "mdat"u8.ToArray(), .. data];
        }
    }
}
