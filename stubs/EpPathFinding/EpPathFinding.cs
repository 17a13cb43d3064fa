// Stand-in for the EpPathFinding.cs path-finding library. Area.cs, Cell.cs and Connection.cs name
// its namespace in a using directive and use nothing from it, so the namespace is all there is.
namespace EpPathFinding.cs
{
}
