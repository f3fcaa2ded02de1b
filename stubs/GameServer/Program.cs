// Stand-in for the game's PHP server: starts the minimal app (see GameServerApp for the options).
GameServerApp.Build(args).Run();
