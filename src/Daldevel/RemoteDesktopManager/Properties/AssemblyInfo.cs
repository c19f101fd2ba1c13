using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RemoteDesktopManager.Tests")]
