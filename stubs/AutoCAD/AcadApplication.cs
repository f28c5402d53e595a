// Stand-in of the CAD program's running application object, as late binding reaches it through
// MarshalEx.GetActiveObject("AutoCAD.Application"): only the active document's full name.
namespace AutoCAD;

public class AcadApplication(string activeDocumentFullName)
{
    public AcadDocument ActiveDocument { get; } = new(activeDocumentFullName);
}

public class AcadDocument(string fullName)
{
    public string FullName { get; } = fullName;
}
