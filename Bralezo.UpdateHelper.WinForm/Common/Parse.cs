/*
 * Declares an empty internal Parse class with no members or behavior.
 */
namespace Bralezo.UpdateHelper.WinForm.Common
{
    internal class Parse
    {
    }
}
