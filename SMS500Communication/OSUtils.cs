/*
 * Declares a static class whose only method, Init, is empty.
 */
namespace SMS500Communication
{
    static class OSUtils
    {
        public static void Init()
        {

        }
    }
}
