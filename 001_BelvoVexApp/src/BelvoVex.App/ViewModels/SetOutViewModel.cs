// TEMPORARY placeholder: the Shell work replaces this file.
namespace BelvoVex.App.ViewModels;

public sealed class SetOutViewModel : BelvoVex.App.Mvvm.ObservableObject
{
    public SetOutViewModel(PointsViewModel points) => throw new NotImplementedException();
}
