using System.Runtime.CompilerServices;

// The tests reach RT's internal classes (e.g. DataLogManager, LeakCheckResultManager).
[assembly: InternalsVisibleTo("Triton160.Tests")]
