// The replacement backend's in-memory store, seeded from a JSON data file; it really keeps what is
// created, updated and deleted while the process runs.
using System.Text.Json;
using System.Text.RegularExpressions;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Ru.Seltevel.Data.V2;

namespace Backend;

public sealed class Store
{
    private static readonly JsonParser Parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));
    private static readonly Regex DeviceId = new Regex("^[0-9a-f]{40}$");

    private readonly Dictionary<int, Timestamp> _deleted = new Dictionary<int, Timestamp>();

    public object Sync { get; } = new object();
    public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();
    public List<RoleDto> Roles { get; } = new List<RoleDto>();
    public SortedDictionary<int, ProjectDto> Projects { get; } = new SortedDictionary<int, ProjectDto>();
    public SortedDictionary<int, ProductDto> Products { get; } = new SortedDictionary<int, ProductDto>();
    public List<ManufacturerDto> Manufacturers { get; } = new List<ManufacturerDto>();
    public List<CityDto> Cities { get; } = new List<CityDto>();
    public JsonElement History { get; private set; }
    public string AnonymousLogin { get; private set; }
    public Timestamp LastModified { get; private set; } = Timestamp.FromDateTime(DateTime.UnixEpoch);

    public sealed class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string[] Roles { get; set; } = Array.Empty<string>();
        public int[] Projects { get; set; } = Array.Empty<int>();
    }

    public static Store Load(string seedPath)
    {
        var store = new Store();
        using var seed = JsonDocument.Parse(File.ReadAllText(seedPath));
        var root = seed.RootElement;
        foreach (var user in root.GetProperty("users").EnumerateArray())
        {
            var value = user.Deserialize<User>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            store.Users[value.Login] = value;
        }

        store.AnonymousLogin = root.GetProperty("anonymous").GetString();
        store.History = root.GetProperty("history").Clone();
        store.Roles.AddRange(Messages<RoleDto>(root, "roles"));
        store.Manufacturers.AddRange(Messages<ManufacturerDto>(root, "manufacturers"));
        store.Cities.AddRange(Messages<CityDto>(root, "cities"));
        foreach (var project in Messages<ProjectDto>(root, "projects"))
        {
            store.Projects[project.Id] = project;
        }

        foreach (var product in Messages<ProductDto>(root, "products"))
        {
            store.Products[product.ProductId] = product;
            store.Touch(product.UpdatedAt);
        }

        return store;
    }

    private static IEnumerable<T> Messages<T>(JsonElement root, string name) where T : IMessage, new()
    {
        return root.GetProperty(name).EnumerateArray().Select(item => Parser.Parse<T>(item.GetRawText())).ToList();
    }

    /// <summary>The login of the caller that the bearer names: a token issued here, or a device id (anonymous).</summary>
    public string Caller(string authorization)
    {
        var token = authorization?.StartsWith("Bearer ") == true ? authorization.Substring(7).Trim() : null;
        if (token == null)
        {
            return null;
        }

        lock (Sync)
        {
            return Users.Values.FirstOrDefault(user => TokenOf(user) == token)?.Login ?? (DeviceId.IsMatch(token) ? AnonymousLogin : null);
        }
    }

    public LoginResponse Login(LoginRequest request)
    {
        lock (Sync)
        {
            if (!Users.TryGetValue(request.Login, out var user) || user.Password != request.Password)
            {
                return null;
            }

            return new LoginResponse { Token = TokenOf(user), Permissions = { Permissions(user) } };
        }
    }

    /// <summary>A user's token stays the same while the password does, so a restarted server still knows it.</summary>
    private static string TokenOf(User user)
    {
        return "t-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(user.Login + "\n" + user.Password))).ToLowerInvariant();
    }

    public IEnumerable<string> Permissions(User user)
    {
        return Roles.Where(role => user.Roles.Contains(role.Id)).SelectMany(role => role.Permissions.Select(p => p.Id)).Distinct();
    }

    public Timestamp Touch(Timestamp time = null)
    {
        time ??= Timestamp.FromDateTime(DateTime.UtcNow);
        if (time > LastModified)
        {
            LastModified = time;
        }

        return time;
    }

    public int NextProductId()
    {
        return Math.Max(Products.Keys.DefaultIfEmpty(0).Max(), _deleted.Keys.DefaultIfEmpty(0).Max()) + 1;
    }

    public void Save(ProductDto product)
    {
        product.UpdatedAt = Touch();
        product.CreatedAt ??= product.UpdatedAt;
        Products[product.ProductId] = product;
    }

    public bool Delete(int productId)
    {
        if (!Products.Remove(productId))
        {
            return false;
        }

        _deleted[productId] = Touch();
        foreach (var project in Projects.Values)
        {
            foreach (var entry in project.Products.Where(p => p.ProductId == productId).ToList())
            {
                project.Products.Remove(entry);
            }
        }

        return true;
    }

    public ResourceChangesDto Changes(DateTime after)
    {
        var since = Timestamp.FromDateTime(DateTime.SpecifyKind(after.ToUniversalTime(), DateTimeKind.Utc));
        return new ResourceChangesDto
        {
            LastModifiedAt = LastModified,
            ChangeIds = { Products.Values.Where(p => p.UpdatedAt > since).Select(p => p.ProductId) },
            DeleteIds = { _deleted.Where(d => d.Value > since).Select(d => d.Key) },
        };
    }

    /// <summary>A product as the API answers it: its base product as stored now, and only a header when asked.</summary>
    public ProductDto Answer(ProductDto product, bool headerOnly = false)
    {
        var answer = product.Clone();
        if (answer.BaseProduct != null && Products.TryGetValue(answer.BaseProduct.ProductId, out var stored) && stored != product)
        {
            answer.BaseProduct = stored.Clone();
        }

        if (headerOnly)
        {
            answer.Attributes.Clear();
            answer.Variants.Clear();
            answer.Attachments.Clear();
            answer.BaseProduct = null;
        }

        return answer;
    }
}
