/*
 * Checks that every bit of a flag set is present, so None always passes.
 */
namespace DefaultNamespace.Controllers
{
    public static class UiElementsEnumExtensions
    {
        public static bool IsFlagSet(this UiElementsEnum value, UiElementsEnum flag)
        {
            return (value & flag) == flag;
        }
    }
}
