// Stand-in for Flickr: the members, photos, albums, favourites, contacts, interesting days and API keys read from flickr-data.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace FlickrReplacement
{
    sealed class Member { public string Nsid, Username, Realname, Location, IconServer, IconFarm, PathAlias, IsPro; }

    sealed class Photo
    {
        public string Id, Owner, Title, Description, Tags, Secret, Server, Farm, Media, OSecret, OFormat;
        public long Views;
        public DateTime Taken, Uploaded;
        public int Width, Height;
    }

    sealed class PhotoSet { public string Id, Owner, Title, Description, Primary; public List<string> Photos; }

    sealed class FlickrData
    {
        public readonly Dictionary<string, (string Secret, string Callback)> Keys = new();
        public string SignedIn;
        public readonly List<Member> Members = new();
        public readonly List<Photo> Photos = new();
        public readonly Dictionary<string, Photo> PhotoById = new();
        public readonly List<PhotoSet> Sets = new();
        public readonly List<(string Member, string Photo)> Faves = new(), Contacts = new();
        public readonly SortedDictionary<string, List<string>> Interesting = new(StringComparer.Ordinal);

        static string A(XElement e, string name, string dflt = "") => (string)e.Attribute(name) ?? dflt;
        static DateTime D(string s) => DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        static List<string> Ids(XElement e) => e.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
        static string Hex(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)))[..10];

        public Member Member(string nsid) => Members.FirstOrDefault(m => m.Nsid == nsid);

        void Add(Photo p)
        {
            // A photo given no secret gets one from a hash of its id, so the same id yields the
            // same secret on every load, whereas Flickr issues each secret itself rather than
            // deriving it from the id.
            p.Secret = p.Secret is null or "" ? Hex(p.Id) : p.Secret;
            p.OSecret = p.OSecret is null or "" ? Hex("o" + p.Id) : p.OSecret;
            Photos.Add(p);
            PhotoById[p.Id] = p;
        }

        public static FlickrData Load(string file)
        {
            var d = new FlickrData();
            var root = XDocument.Load(file).Root;
            foreach (var e in root.Elements("key")) d.Keys[A(e, "api_key")] = (A(e, "secret"), A(e, "callback"));
            d.SignedIn = A(root.Element("signedin"), "nsid");
            foreach (var e in root.Elements("member"))
                d.Members.Add(new Member
                {
                    Nsid = A(e, "nsid"), Username = A(e, "username"), Realname = A(e, "realname"), Location = A(e, "location"),
                    IconServer = A(e, "iconserver", "0"), IconFarm = A(e, "iconfarm", "0"), PathAlias = A(e, "path_alias"), IsPro = A(e, "ispro", "0")
                });
            foreach (var e in root.Elements("photo"))
                d.Add(new Photo
                {
                    Id = A(e, "id"), Owner = A(e, "owner"), Title = A(e, "title"), Description = A(e, "description"), Tags = A(e, "tags"),
                    Secret = A(e, "secret"), Server = A(e, "server"), Farm = A(e, "farm"), Media = A(e, "media", "photo"),
                    Views = long.Parse(A(e, "views", "0")), Taken = D(A(e, "taken")), Uploaded = D(A(e, "uploaded")),
                    OSecret = A(e, "originalsecret"), OFormat = A(e, "originalformat", "jpg"),
                    Width = int.Parse(A(e, "width")), Height = int.Parse(A(e, "height"))
                });
            foreach (var e in root.Elements("set"))
                d.Sets.Add(new PhotoSet { Id = A(e, "id"), Owner = A(e, "owner"), Title = A(e, "title"), Description = A(e, "description"), Primary = A(e, "primary"), Photos = Ids(e) });
            foreach (var g in root.Elements("generate")) d.Generate(g);
            foreach (var e in root.Elements("fave")) d.Faves.Add((A(e, "member"), A(e, "photo")));
            foreach (var e in root.Elements("contact")) d.Contacts.Add((A(e, "member"), A(e, "other")));
            foreach (var e in root.Elements("interesting")) d.Interesting[A(e, "date")] = Ids(e);
            return d;
        }

        // <generate owner photos sets titlePrefix firstPhoto firstSet uploaded/>: photo i (1..photos) is "{prefix} i",
        // uploaded an hour after the one before; album 1 holds every photo, album j > 1 holds two of them.
        void Generate(XElement g)
        {
            string owner = A(g, "owner"), pre = A(g, "titlePrefix");
            int n = int.Parse(A(g, "photos")), sets = int.Parse(A(g, "sets"));
            long firstPhoto = long.Parse(A(g, "firstPhoto")), firstSet = long.Parse(A(g, "firstSet"));
            var start = D(A(g, "uploaded"));
            var ids = new List<string>();
            for (int i = 1; i <= n; i++)
            {
                var id = (firstPhoto + i - 1).ToString();
                ids.Add(id);
                Add(new Photo
                {
                    Id = id, Owner = owner, Title = pre + " " + i, Description = $"{pre} photo {i} of {n}.", Tags = pre.ToLowerInvariant() + " city",
                    Server = (1000 + i % 7).ToString(), Farm = (1 + i % 3).ToString(), Media = "photo", Views = i * 37 % 1000,
                    Taken = start.AddHours(i - 1).AddMinutes(-20), Uploaded = start.AddHours(i - 1), OFormat = "jpg",
                    Width = i % 2 == 1 ? 2048 : 800, Height = i % 2 == 1 ? 1536 : 600
                });
            }
            for (int j = 1; j <= sets; j++)
            {
                var ps = j == 1 ? ids : new List<string> { ids[(2 * j - 4) % n], ids[(2 * j - 3) % n] };
                Sets.Add(new PhotoSet { Id = (firstSet + j - 1).ToString(), Owner = owner, Title = $"{pre} album {j}", Description = j == 1 ? $"Every {pre.ToLowerInvariant()} photo." : $"{pre} album {j} of {sets}.", Primary = ps[0], Photos = ps });
            }
        }
    }
}
