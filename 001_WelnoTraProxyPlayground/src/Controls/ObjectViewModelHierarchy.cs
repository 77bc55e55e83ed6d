/*
 * Wraps one root object in an ObjectViewModel and exposes it as the only member of a read-only
 * first-generation collection, so it can be bound as the top level of a tree.
 */
using System.Collections.ObjectModel;

namespace WelnoTra.ProxyPlayground.Controls;

public class ObjectViewModelHierarchy
{
    private readonly ReadOnlyCollection<ObjectViewModel> _firstGeneration;
    private readonly ObjectViewModel _rootObject;

    public ObjectViewModelHierarchy(object rootObject)
    {
        _rootObject = new ObjectViewModel(rootObject);
        _firstGeneration = new (new[] { _rootObject });
    }

    public ReadOnlyCollection<ObjectViewModel> FirstGeneration => _firstGeneration;
}
