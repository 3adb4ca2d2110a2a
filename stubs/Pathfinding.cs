// Stand-in for the A* Pathfinding Project: BossBehaviour imports its namespace and uses none of its types.
// A namespace exists in an assembly only through a type, hence this empty one.
namespace Pathfinding
{
	internal static class Namespace { }
}
