// The engine stand-in keeps one world per process: tests run one at a time, with their own data folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestRun
{
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void UsePrivateDataPath()
	{
		System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N")));
	}
}
