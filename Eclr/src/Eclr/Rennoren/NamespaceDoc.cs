/*
 * Namespace holding an empty class that declares no members.
 */
namespace Eclr.Rennoren
{
	class NamespaceDoc
	{
	}
}
