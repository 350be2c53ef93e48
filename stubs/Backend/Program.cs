// Replacement for the app's backend and for the Yandex Disk public-resources API, bound to loopback by --urls.
using Backend;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var dataRoot = app.Configuration["DataRoot"] ?? Path.Combine(AppContext.BaseDirectory, "data");
YandexDisk.Map(app, app.Configuration["DiskRoot"] ?? Path.Combine(dataRoot, "disk"));

app.Run();
