namespace Welritra
{
    public abstract class Singleton<T> where T : class, new()
    {
        /// <summary>
        /// The only instance
        /// </summary>
        private static T _instance;

        /// <summary>
        /// The syslock for thread-safe
        /// </summary>
        private static readonly object syslock = new object();

        /// <summary>
        /// Prevents a default instance of the <see cref="Singleton&lt;T&gt;" /> class from being
        /// created
        /// </summary>
        protected Singleton()
        {
        }

        /// <summary>
        /// Gets the only instance
        /// </summary>
        public static T Instance
        {
            get
            {
                // 这里之所以要双检查，目的是降低线程锁竞争。
                if (Singleton<T>._instance == null)
                {
                    lock (Singleton<T>.syslock)
                    {
                        if (Singleton<T>._instance == null)
                        {
                            Singleton<T>._instance = new T();
                        }
                    }
                }

                return Singleton<T>._instance;
            }
        }
    }
}
