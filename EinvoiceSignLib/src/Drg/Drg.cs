// The namespace that SignatureHelper78 imports; none of its members are called.
namespace Drg
{
}
