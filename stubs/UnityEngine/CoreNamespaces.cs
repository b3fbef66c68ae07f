// Stand-in for UnityEngine's empty-for-us namespaces (Unity engine; not rebuilt here): the game's files import
// UnityEngine.Assertions and UnityEngine.Serialization but use nothing from them. A namespace in a referenced
// assembly exists only while it holds a type, hence one internal marker each. (The attributes are in Attributes.cs.)
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
