namespace WelnoTra.ProxyPlayground.Controls;

/// <summary>
/// One node of an <see cref="ObjectViewModelHierarchy"/>, wrapping the object it shows.
/// </summary>
public class ObjectViewModel
{
    private readonly object _object;

    public ObjectViewModel(object obj)
    {
        _object = obj;
    }
}
