// Stand-in of the app's backend API: the program that serves it.
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data FILE]
using Server;

ServerApp.Create(args).Run();
