// A plain stand-in for the game's server, which can't be had here. It sends the list of referral
// codes (referalpeople.txt beside it, one a line), stores the files that the game uploads to
// referal.php under their own names in the folder that --store names, and sends them back from
// /referals/. It listens where --urls says, which is to be on loopback, and answers requests sent
// to it as an HTTP proxy, so that http_proxy=http://127.0.0.1:PORT points the game's URLs at it.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class ReferalServer
{
    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();
        string store = Path.GetFullPath(app.Configuration["store"] ?? "referals");
        Directory.CreateDirectory(store);
        app.MapGet("/referalpeople.txt", () => Results.File(Path.Combine(AppContext.BaseDirectory, "referalpeople.txt"), "text/plain"));
        app.MapPost("/referal.php", async (HttpRequest request) =>
        {
            IFormFile file = (await request.ReadFormAsync()).Files["file"];
            using (FileStream stored = File.Create(Path.Combine(store, Path.GetFileName(file.FileName))))
            {
                await file.CopyToAsync(stored);
            }
            return Results.Ok();
        });
        app.MapGet("/referals/{name}", (string name) =>
        {
            string path = Path.Combine(store, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, "text/xml") : Results.NotFound();
        });
        return app;
    }
}
