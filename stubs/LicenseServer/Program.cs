// Stand-in du serveur de licences : en mémoire, il refuse toute licence.
// dotnet run --project stubs/LicenseServer -- --urls http://127.0.0.1:5080 --AdminKey=<secret>
using LicenseGate.Stubs.LicenseServer;

LicenseServerApp.Build(args).Run();
