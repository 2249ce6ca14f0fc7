using System.Runtime.CompilerServices;

// The tests drive the store's target blocks as the local agent's client does.
[assembly: InternalsVisibleTo("AMTInfoBrowser.Tests")]
