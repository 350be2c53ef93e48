// The replacement backend's V2 API: protobuf JSON, Bearer tokens, errors in the shape the app reads.
using System.Globalization;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Ru.Seltevel.Data.V2;

namespace Backend;

public static class ApiV2
{
    private static readonly JsonParser Parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

    public static void Map(WebApplication app, Store store, string contentRoot, string outbox)
    {
        var api = app.MapGroup("/api/v2");

        api.MapPost("/auth/login", async (HttpContext context) =>
        {
            var answer = store.Login(await Body<LoginRequest>(context));
            return answer == null ? Error(context, 403, "Forbidden", "Bad credentials") : Proto(answer);
        });

        Get(api, store, "/user", (context, user) => new UserInfoDto
        {
            Login = user.Login, Permissions = { store.Permissions(user) }, Roles = { user.Roles },
        });

        Get(api, store, "/admin/roles", (context, user) => new RoleGetAllResponse { Values = { store.Roles } });

        Get(api, store, "/city", (context, user) => new CityListDto { Items = { store.Cities } });

        Get(api, store, "/projects/list", (context, user) => new ProjectGetAllResponse { Values = { store.Projects.Values } });

        Get(api, store, "/projects/get/{projectId}", (context, user) =>
            store.Projects.TryGetValue(RouteInt(context, "projectId"), out var project) ? project : null);

        Get(api, store, "/projects/{projectId}/products/list", (context, user) =>
            store.Projects.TryGetValue(RouteInt(context, "projectId"), out var project) ? ProjectProducts(store, project) : null);

        Get(api, store, "/user/projects/list", (context, user) =>
        {
            var id = Int(context, "id");
            var shortly = Bool(context, "shortly") == true;
            var list = new ProjectDtoList();
            foreach (var projectId in user.Projects.Where(p => id == null || p == id))
            {
                if (store.Projects.TryGetValue(projectId, out var project))
                {
                    var answer = project.Clone();
                    if (shortly)
                    {
                        answer.Products.Clear();
                    }

                    list.Values.Add(answer);
                }
            }

            return list;
        });

        Get(api, store, "/user/projects/permissions", (context, user) =>
        {
            var ids = Ids(context);
            var permissions = new ProjectsPermissionsDto();
            foreach (var projectId in user.Projects.Where(p => ids.Count == 0 || ids.Contains(p)))
            {
                permissions.Values.Add(new ProjectPermissionsDto { ProjectId = projectId, Permissions = { store.Permissions(user) }, Roles = { user.Roles } });
            }

            return permissions;
        });

        Get(api, store, "/user/changes", (context, user) => new UserUpdateResponseDto());

        Get(api, store, "/user/products/list", (context, user) =>
        {
            var after = Time(context, "modifiedAfter");
            var list = new ProductDtoList();
            var ids = user.Projects.Where(store.Projects.ContainsKey).SelectMany(p => store.Projects[p].Products).Select(p => p.ProductId).ToHashSet();
            list.Values.AddRange(store.Products.Values.Where(p => ids.Contains(p.ProductId) && p.UpdatedAt > after).Select(p => store.Answer(p)));
            return list;
        });

        Get(api, store, "/products/changes", (context, user) => store.Changes(Time(context, "modifiedAfter").ToDateTime()));

        Get(api, store, "/products/list", (context, user) =>
        {
            var ids = Ids(context);
            var categoryId = Int(context, "categoryId");
            var requireOfferId = Bool(context, "requireOfferId") == true;
            var headerOnly = Bool(context, "headerOnly") == true;
            var matching = store.Products.Values
                .Where(p => ids.Count == 0 || ids.Contains(p.ProductId))
                .Where(p => categoryId == null || p.CategoryId == categoryId)
                .Where(p => !requireOfferId || !string.IsNullOrEmpty(p.OfferId))
                .ToList();
            var size = Math.Max(1, Int(context, "size") ?? 20);
            var page = Math.Max(0, Int(context, "page") ?? 0);
            var response = new ProductGetAllResponse { Page = new PageDto { PageSize = size, TotalElements = matching.Count } };
            response.Values.AddRange(matching.Skip((int)Math.Min(int.MaxValue, (long)page * size)).Take(size).Select(p => store.Answer(p, headerOnly)));
            return response;
        });

        Get(api, store, "/products/findByOfferId", (context, user) =>
        {
            var offers = context.Request.Query["id"].ToHashSet();
            var list = new ProductDtoList();
            list.Values.AddRange(store.Products.Values.Where(p => offers.Contains(p.OfferId)).Select(p => store.Answer(p)));
            return list;
        });

        Get(api, store, "/manufacturers", (context, user) =>
        {
            var size = Math.Max(1, Int(context, "size") ?? 20);
            var page = Math.Max(0, Int(context, "page") ?? 0);
            var response = new ManufacturerGetAllResponse { Page = new PageDto { PageSize = size, TotalElements = store.Manufacturers.Count } };
            response.Values.AddRange(store.Manufacturers.Skip((int)Math.Min(int.MaxValue, (long)page * size)).Take(size));
            return response;
        });

        Get(api, store, "/disk", (context, user) =>
        {
            var path = context.Request.Query["path"].ToString().Trim('/');
            var folder = Path.GetFullPath(Path.Combine(contentRoot, "disk", path));
            if (!folder.StartsWith(Path.GetFullPath(Path.Combine(contentRoot, "disk")), StringComparison.Ordinal) || !Directory.Exists(folder))
            {
                return null;
            }

            var item = new DiskItemDto { Type = DiskItemTypeDto.Dir, Name = Path.GetFileName(folder), Path = path, Embedded = new DiskEmbeddedDto() };
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var info = new FileInfo(file);
                item.Embedded.Items.Add(new DiskItemDto
                {
                    Type = DiskItemTypeDto.File, Name = info.Name, Path = $"{path}/{info.Name}", Size = (int)info.Length,
                    Created = Timestamp.FromDateTime(info.CreationTimeUtc), Modified = Timestamp.FromDateTime(info.LastWriteTimeUtc),
                });
            }

            return item;
        });

        Send<ProductDto>(api, store, "POST", "/products/create", (context, user, product) =>
        {
            product.ProductId = store.NextProductId();
            store.Save(product);
            return new ProductIdDto { ProductId = product.ProductId, Name = product.Name };
        });

        Send<ProductDto>(api, store, "PUT", "/products/update", (context, user, product) =>
        {
            if (!store.Products.TryGetValue(product.ProductId, out var stored))
            {
                return null;
            }

            product.CreatedAt = stored.CreatedAt;
            // Attachments change only through the image and attach endpoints.
            product.Attachments.Clear();
            product.Attachments.AddRange(stored.Attachments);
            store.Save(product);
            return new Empty();
        });

        Send<Empty>(api, store, "DELETE", "/products/{productId}", (context, user, none) =>
            store.Delete(RouteInt(context, "productId")) ? new Empty() : null);

        Send<Empty>(api, store, "DELETE", "/products/{productId}/attach/{attachmentId}", (context, user, none) =>
        {
            if (!store.Products.TryGetValue(RouteInt(context, "productId"), out var product))
            {
                return null;
            }

            var attachment = product.Attachments.FirstOrDefault(a => a.Id == RouteInt(context, "attachmentId"));
            if (attachment == null)
            {
                return null;
            }

            product.Attachments.Remove(attachment);
            store.Save(product);
            return new Empty();
        });

        Send<ProductVariantDto>(api, store, "POST", "/products/{productId}/variants/create", (context, user, variant) =>
        {
            if (!store.Products.TryGetValue(RouteInt(context, "productId"), out var product))
            {
                return null;
            }

            product.Variants.Add(variant);
            store.Save(product);
            return new ProductVariantIdDto();
        });

        Send<Empty>(api, store, "POST", "/projects/{projectId}/products/add/{productId}", (context, user, none) =>
        {
            if (!store.Projects.TryGetValue(RouteInt(context, "projectId"), out var project)
                || !store.Products.TryGetValue(RouteInt(context, "productId"), out var product))
            {
                return null;
            }

            var entry = new ProductIdDto { ProductId = product.ProductId, Name = product.Name };
            if (project.Products.All(p => p.ProductId != product.ProductId))
            {
                project.Products.Add(entry);
            }

            return entry;
        });

        Send<ManufacturerDto>(api, store, "PUT", "/manufacturers", (context, user, manufacturer) =>
        {
            store.Manufacturers.RemoveAll(m => m.Id == manufacturer.Id);
            store.Manufacturers.Add(manufacturer);
            return new Empty();
        });

        api.MapPost("/products/{productId}/image", async (HttpContext context) =>
        {
            var user = Authorize(context, store);
            if (user == null)
            {
                return Error(context, 401, "Unauthorized", "Token not found");
            }

            var form = await context.Request.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            var productId = RouteInt(context, "productId");
            if (file == null)
            {
                return Error(context, 400, "Bad Request", "No file");
            }

            var relative = $"products/{productId}/{Path.GetFileName(file.FileName)}";
            var target = Path.Combine(contentRoot, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            await using (var stream = File.Create(target))
            {
                await file.CopyToAsync(stream);
            }

            var url = $"{context.Request.Scheme}://{context.Request.Host}/content/{relative}";
            lock (store.Sync)
            {
                if (!store.Products.TryGetValue(productId, out var product))
                {
                    return Error(context, 404, "Not Found", $"Product {productId} not found");
                }

                var id = store.Products.Values.SelectMany(p => p.Attachments).Select(a => a.Id).DefaultIfEmpty(0).Max() + 1;
                product.Attachments.Add(new ProductAttachmentDto { Id = id, Name = file.FileName, Url = url });
                store.Save(product);
            }

            return Proto(new ImageDto { Url = url });
        });

        Send<EmailDto>(api, store, "POST", "/email/send", (context, user, email) =>
        {
            var folder = Path.Combine(outbox, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            var message = email.Clone();
            foreach (var attachment in message.Attachments)
            {
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(attachment.Name)), attachment.Data.ToByteArray());
                attachment.Data = ByteString.Empty;
            }

            File.WriteAllText(Path.Combine(folder, "message.json"), JsonFormatter.Default.Format(message));
            return new Empty();
        });
    }

    private static void Get(RouteGroupBuilder api, Store store, string pattern, Func<HttpContext, Store.User, IMessage> answer)
    {
        api.MapGet(pattern, (HttpContext context) => Handle(context, store, user => answer(context, user)));
    }

    private static void Send<T>(RouteGroupBuilder api, Store store, string method, string pattern, Func<HttpContext, Store.User, T, IMessage> answer)
        where T : IMessage, new()
    {
        api.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
        {
            T body;
            try
            {
                body = await Body<T>(context);
            }
            catch (InvalidProtocolBufferException e)
            {
                return Error(context, 400, "Bad Request", e.Message);
            }

            return Handle(context, store, user => answer(context, user, body));
        });
    }

    private static IResult Handle(HttpContext context, Store store, Func<Store.User, IMessage> answer)
    {
        var user = Authorize(context, store);
        if (user == null)
        {
            return Error(context, 401, "Unauthorized", "Token not found");
        }

        IMessage result;
        lock (store.Sync)
        {
            result = answer(user);
        }

        return result == null ? Error(context, 404, "Not Found", "Resource not found") : Proto(result);
    }

    private static Store.User Authorize(HttpContext context, Store store)
    {
        var login = store.Caller(context.Request.Headers.Authorization);
        return login != null && store.Users.TryGetValue(login, out var user) ? user : null;
    }

    private static async Task<T> Body<T>(HttpContext context) where T : IMessage, new()
    {
        using var reader = new StreamReader(context.Request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new T() : Parser.Parse<T>(text);
    }

    private static IResult Proto(IMessage message)
    {
        return Results.Text(JsonFormatter.Default.Format(message), "application/json");
    }

    private static IResult Error(HttpContext context, int status, string error, string message)
    {
        return Results.Json(new { timestamp = DateTime.UtcNow.ToString("o"), status, error, message, path = context.Request.Path.Value },
            statusCode: status);
    }

    private static ProductDtoList ProjectProducts(Store store, ProjectDto project)
    {
        var list = new ProductDtoList();
        foreach (var entry in project.Products)
        {
            if (store.Products.TryGetValue(entry.ProductId, out var product))
            {
                list.Values.Add(store.Answer(product));
            }
        }

        return list;
    }

    private static int RouteInt(HttpContext context, string name)
    {
        return int.TryParse(context.Request.RouteValues[name]?.ToString(), out var value) ? value : -1;
    }

    private static int? Int(HttpContext context, string name)
    {
        return int.TryParse(context.Request.Query[name], out var value) ? value : null;
    }

    private static bool? Bool(HttpContext context, string name)
    {
        return bool.TryParse(context.Request.Query[name], out var value) ? value : null;
    }

    private static HashSet<int> Ids(HttpContext context)
    {
        return context.Request.Query["id"].Select(id => int.TryParse(id, out var value) ? value : (int?)null)
            .Where(id => id != null).Select(id => id.Value).ToHashSet();
    }

    private static Timestamp Time(HttpContext context, string name)
    {
        return DateTime.TryParse(context.Request.Query[name], CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var value)
            ? Timestamp.FromDateTime(DateTime.SpecifyKind(value, DateTimeKind.Utc))
            : Timestamp.FromDateTime(DateTime.UnixEpoch);
    }
}
