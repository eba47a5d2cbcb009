/*
 * Declares an internal class whose sole method, Init, does nothing.
 */
namespace SMS500Communication
{
    class OSCommsConfig
    {


        public void Init()
        {

        }

    }
}
