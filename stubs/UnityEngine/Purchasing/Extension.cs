// Stand-in for Unity IAP's extension namespace. DemoInventory.cs names it in a using directive
// and uses nothing from it, so the namespace is all there is.
namespace UnityEngine.Purchasing.Extension
{
}
