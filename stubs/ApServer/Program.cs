// Console host of the Archipelago server stand-in: dotnet run --project stubs/ApServer [-- seed.json [port]]
var seed = File.ReadAllText(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json"));
using var server = new ApServer.Server(seed, args.Length > 1 ? int.Parse(args[1]) : 38281);
server.Start();
while (Console.ReadLine() is { } line)
{
    var parts = line.Split(' ', 3);
    if (parts.Length == 3 && parts[0] == "/send")
        server.Send(parts[1], parts[2]);
    else
        Console.WriteLine("Usage: /send <slot name> <item name>");
}
await Task.Delay(Timeout.Infinite); // stdin closed: serve until killed
