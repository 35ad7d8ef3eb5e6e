/*
 * Declares an internal class with an empty constructor and no state.
 */
namespace JalviRia.Service
{
    class Filemanager
    {

        public Filemanager()
        {

        }
    }
}
