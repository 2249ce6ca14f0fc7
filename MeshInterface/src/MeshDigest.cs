using System.Security.Cryptography;

namespace MeshInterface
{
}
