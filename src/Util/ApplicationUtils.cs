/*
 * Declares ApplicationUtils, a public class with no members.
 */
namespace QuaneVel.Util
{
    public class ApplicationUtils
    {
    }
}
