using MeltdownReactor;
using MeltdownReactor.Example;

MTFO.API.MTFOPathAPI.CustomPath = args[0];
new EntryPoint().Load();
var level = new StandInLevel();
level.Reactor.OnBuildDone();
