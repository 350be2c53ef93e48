/*
 * Integer constants naming the fabrics section (0) and the sofas section (1).
 */
namespace DefaultNamespace.Controllers
{
    public static class UpdateNavigation
    {
        public const int Fabrics = 0;
        public const int Sofas = 1;
    }
}
