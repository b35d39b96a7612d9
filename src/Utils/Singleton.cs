/*
 * Lazily creates and caches one T per closed generic type on the first GetInstance call.
 */
namespace Utils
{
    public class Singleton<T> where T : new()
    {
        private static T instance;

        public static T GetInstance()
        {
            if (instance == null)
            {
                instance = new T();
            }
            return instance;
        }
    }
}
