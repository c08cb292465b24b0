// Stand-in for the namespace Windows.Storage of the Windows Phone runtime, which the
// communication library imports and does not use. A namespace reaches other assemblies only
// through a type, so it holds one that nothing can see.
namespace Windows.Storage
{
	internal static class StorageNamespace
	{
	}
}
