// Stands in for the product's web services: starts the in-memory stand-in server.
// Address: --urls http://127.0.0.1:PORT, else the environment variable ELTADOR_STANDIN_URLS, else http://127.0.0.1:5080.
EltadorWebServices.StandInServer.Create(args).Run();
