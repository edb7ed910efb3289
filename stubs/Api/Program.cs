// Stand-in for every server the app calls; see ApiServer. Run: dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080 [--seed path]
ApiStub.ApiServer.Build(args).Run();
