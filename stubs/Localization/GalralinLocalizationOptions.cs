// Stand-in for the Galralin framework's localization options: resources by type and their base
// resources. Texts themselves come from plain AddLocalization(), which shows the key where no text exists.
namespace Ixtetor.Galralin.Localization;

public class GalralinLocalizationOptions
{
    public LocalizationResourceDictionary Resources { get; } = new();
}

public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
{
    public LocalizationResource Add<TResource>()
    {
        var resource = new LocalizationResource(typeof(TResource));
        Add(typeof(TResource), resource);
        return resource;
    }

    public LocalizationResource Get<TResource>() => this[typeof(TResource)];
}

public class LocalizationResource(Type resourceType)
{
    public Type ResourceType { get; } = resourceType;

    public List<Type> BaseResourceTypes { get; } = [];

    public LocalizationResource AddBaseTypes(params Type[] types)
    {
        BaseResourceTypes.AddRange(types);
        return this;
    }
}
