using System.Runtime.CompilerServices;

// The generated OpenAPI client and the markdown parser are internal; the tests reach them directly.
[assembly: InternalsVisibleTo("Tortenex.CRMDesktop.Tests")]
