using System.Runtime.CompilerServices;

// The tests open the main window and start the program's exception sink as the program does.
[assembly: InternalsVisibleTo("AMTInfoBrowser.Tests")]
