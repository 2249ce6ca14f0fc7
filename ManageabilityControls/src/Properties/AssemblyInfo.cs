using System.Runtime.CompilerServices;

// The tests read the terminal screen's colours.
[assembly: InternalsVisibleTo("AMTInfoBrowser.Tests")]
