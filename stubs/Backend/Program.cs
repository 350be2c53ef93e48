// Replacement for the app's backend and for the Yandex Disk public-resources API, bound to loopback by --urls.
// Settings (command line or environment): DataRoot (seed.json and content/), DiskRoot (public Yandex Disk folders),
// Outbox (where email/send writes its messages).
using Backend;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var dataRoot = app.Configuration["DataRoot"] ?? Path.Combine(AppContext.BaseDirectory, "data");
var contentRoot = Path.Combine(dataRoot, "content");
var store = Store.Load(Path.Combine(dataRoot, "seed.json"));

app.Use((context, next) =>
{
    context.Request.Path = new PathString(System.Text.RegularExpressions.Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
    return next(context);
});
app.UseRouting();

ApiV2.Map(app, store, contentRoot, app.Configuration["Outbox"] ?? Path.Combine(dataRoot, "outbox"));
ApiV1.Map(app, store);
Content.Map(app, contentRoot);
YandexDisk.Map(app, app.Configuration["DiskRoot"] ?? Path.Combine(dataRoot, "disk"));

app.Run();
