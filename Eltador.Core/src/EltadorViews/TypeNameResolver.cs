/*
 * Maps a base type, a type name and a version to the concrete type used for versioned
 * deserialization. The resolver starts with entries merged from an external repository.
 * InitializeLocalRepository adds the three local types and must be called separately.
 */
using System;
using System.Collections.Generic;


namespace Eltador.EltadorViews
{
    public class TypeNameResolver : ITypeNameResolver
    {
        private readonly TypeRepository _repository = new TypeRepository();

        public TypeNameResolver(IExternalTypeRepositoryProvider provider)
        {
            _repository.MergeWith(provider.GetRepository());
        }

        public bool TryResolve(Type objectType, string typeName, int version, out Type type)
        {
            return _repository.TryGetType(objectType, typeName, version, out type);
        }

        public void InitializeLocalRepository()
        {
            _repository.Add<PresetSettingsSource, PresetSettingsSource>();
            _repository.Add<ViewReference, ViewReference>();
            _repository.Add<FavoriteState, FavoriteState>();
        }
    }

    public class TypeRepository
    {
        private readonly Dictionary<Tuple<Type, string, int>, Type> _registeredTypes = new Dictionary<Tuple<Type, string, int>, Type>();

        public void Add<TBase, TDerived>()
            where TBase : IVersionableData
            where TDerived : TBase, new()
        {
            // An instance is built only to read its TypeName and Version, which is why a
            // parameterless constructor is required.
            var derived = new TDerived();

            var key = Tuple.Create(typeof(TBase), derived.TypeName, derived.Version);
            // Dictionary.Add throws on a duplicate key, so registering an existing base, name and
            // version combination fails.
            _registeredTypes.Add(key, typeof(TDerived));
        }

        public bool TryGetType(Type objectType, string typeName, int version, out Type type)
        {
            var key = Tuple.Create(objectType, typeName, version);
            return _registeredTypes.TryGetValue(key, out type);
        }

        public void MergeWith(TypeRepository other)
        {
            foreach (var kvp in other._registeredTypes)
            {
                // The indexer overwrites, so entries from the merged repository replace existing
                // ones with the same key.
                _registeredTypes[kvp.Key] = kvp.Value;
            }
        }
    }
}
