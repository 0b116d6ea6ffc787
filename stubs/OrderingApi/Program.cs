// Stand-in for the ordering web API: starts the server on the address --urls gives.
OrderingApi.OrderingApiServer.Build(args).Run();
