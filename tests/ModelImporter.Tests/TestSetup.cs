using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points the user's folders (home, documents, application data) at a scratch folder, wiped before
/// any test runs, so the tests leave the user's own folders untouched.
/// </summary>
static class TestSetup {
	public static string Home;

	[ModuleInitializer]
	internal static void RedirectUserFolders() {
		Home = Path.Combine(Path.GetTempPath(), "ModelImporterTests");
		if(Directory.Exists(Home))
			Directory.Delete(Home, true);
		Directory.CreateDirectory(Home);
		Environment.SetEnvironmentVariable("HOME", Home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
	}
}
