/*
 * Declares contracts with no behavior. It holds an id-handling enum, delegate signatures for
 * validation events, object construction and method calls, and interfaces for resolving contracts,
 * tracking references, reading and writing values, and exposing wrapped collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// None is 0, so a field of this type that is never assigned reads as None.
    /// </summary>
    public enum UndefinedSchemaIdHandling
    {
        None = 0,
        UseTypeName = 1,
        UseAssemblyQualifiedName = 2
    }

    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
namespace Newtonsoft.Json.Serialization
{
    public delegate object ObjectConstructor<T>(params object[] args);

    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }

    internal interface IMetadataTypeAttribute
    {
        Type MetadataClassType { get; }
    }

    /// <summary>
    /// Each member takes the same opaque context first; a string reference and an object value are
    /// the two sides of the mapping these members query and extend.
    /// </summary>
    public interface IReferenceResolver
    {
        object ResolveReference(object context, string reference);
        string GetReference(object context, object value);
        bool IsReferenced(object context, object value);
        void AddReference(object context, string reference, object value);
    }

    /// <summary>
    /// Values travel as object, so value types are boxed on both the get and the set side.
    /// </summary>
    public interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }
}
namespace Newtonsoft.Json.Utilities
{
    public delegate object D1();

    /// <summary>
    /// UnderlyingCollection is typed object, so callers cast it back to the wrapped type
    /// themselves.
    /// </summary>
    internal interface IWrappedCollection : IList, ICollection, IEnumerable
    {
        object UnderlyingCollection { get; }
    }

    internal delegate T Creator<T>();

    internal interface IWrappedDictionary : IDictionary, ICollection, IEnumerable
    {
        object UnderlyingDictionary { get; }
    }

    internal interface IWrappedList : IList, ICollection, IEnumerable
    {
        object UnderlyingList { get; }
    }

    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
