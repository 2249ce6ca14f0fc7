using System.Runtime.CompilerServices;

// The tests point the stack's settings (discovery's range) at the stand-ins on this computer.
[assembly: InternalsVisibleTo("AMTInfoBrowser.Tests")]
