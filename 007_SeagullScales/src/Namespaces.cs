// Namespaces that TextProtocol imports; nothing it uses stands in them.
namespace Seagull.Scales.Logging
{
}

namespace Seagull.Scales.NotEmbedded
{
}
