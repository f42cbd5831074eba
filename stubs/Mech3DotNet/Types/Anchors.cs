// Stand-in for Mech3DotNet namespaces the callers import but take no type from (Decoders, Helpers, Types.Mech).
namespace Mech3DotNet.Decoders { internal static class NamespaceAnchor { } }
namespace Mech3DotNet.Helpers { internal static class NamespaceAnchor { } }
namespace Mech3DotNet.Types.Mech { internal static class NamespaceAnchor { } }
