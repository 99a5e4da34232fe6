using System.Runtime.CompilerServices;

// The tests call the internal components (the login services, ...) as the session manager does.
[assembly: InternalsVisibleTo("QUAREVIA.Trader.Api.Tests")]
