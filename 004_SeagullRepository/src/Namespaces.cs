// Namespaces that WebDav_File and FileSystem_FileInfo import; nothing they use stands in them.
namespace Seagull.Repository.Common
{
}

namespace Seagull.Repository.Caching
{
}

namespace Seagull.Repository.Modeling
{
}
