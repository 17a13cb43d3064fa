// Stand-in for the RotaryHeart physics extension plug-in. Generator.cs names its namespace in a
// using directive and uses nothing from it, so the namespace is all there is.
namespace RotaryHeart.Lib.PhysicsExtension
{
}
