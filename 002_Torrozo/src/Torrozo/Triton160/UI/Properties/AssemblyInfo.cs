using System.Runtime.CompilerServices;

// The tests reach the UI's internal classes (e.g. WcfClient, SystemConfigManager).
[assembly: InternalsVisibleTo("Triton160.Tests")]
