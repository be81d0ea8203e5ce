namespace CyneRex.InterfacesLibrary.ProjectModel
{
    public interface IZennoTable
    {
        bool Reload();
    }
}
