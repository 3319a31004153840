// Stand-in for Microsoft.Office.Core's ribbon interfaces: Office asks an add-in for its ribbon XML
// and calls each button's callback by name with the control that was clicked.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string ribbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}
